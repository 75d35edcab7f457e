// Stand-in for Unitycoding's UIUtility: finds an active object of a type by name.
using System.Linq;
using UnityEngine;

namespace Unitycoding.UIWidgets
{
	public static class UIUtility
	{
		public static T Find<T>(string name) where T : Object =>
			Object.FindObjectsOfType<T>().FirstOrDefault(o => o.name == name);
	}
}

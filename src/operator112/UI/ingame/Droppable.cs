/*
 * Holds a single DroppableType value on a GameObject.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace com.drarezo.operator112.UI.ingame
{
	public class Droppable : MonoBehaviour
	{
		public DroppableType droppableType;
	}
}

/*
 * A list row that shows a person's photo: it fills the image proxy from PersonDetails and moves
 * the background to sibling index 0 so it draws behind.
 */
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.operator112.UI.common;
using UnityEngine;

namespace com.drarezo.operator112.UI.ingame
{
	public class PhotoProxy : ListElement<PersonDetails>
	{
		public PersonImageProxy proxy;

		public GameObject background;

		protected override void UpdateElementData(PersonDetails element)
		{
			proxy.Init(element);
			background.transform.SetSiblingIndex(0);
		}
	}
}

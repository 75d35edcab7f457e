/*
 * A ListView of PhotoProxy rows for PersonDetails; the constructor names the "PhotoProxy" prefab
 * used for rows.
 */
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.operator112.UI.common;
using UnityEngine;

namespace com.drarezo.operator112.UI.ingame
{
	public class PhotoProxyList : ListView<PersonDetails, PhotoProxy>
	{
		private PhotoProxyList()
		{
			PrefabName = "PhotoProxy";
		}
	}
}

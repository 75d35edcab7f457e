/*
 * Creates one DLCLabel from the prefab under this object for each entry from DLCInfo at Awake. The
 * list is walked backwards, and each new instance becomes the last child, so the child order is
 * the reverse of GetAllDlcs.
 */
using System.Collections.Generic;
using UnityEngine;
using com.drarezo.utilities.dlc;

namespace com.drarezo.operator112.UI.menu
{
	public class DLCsParent : MonoBehaviour
	{
		public DLCLabel prefab;

		private void Awake()
		{
			List<DLCData> list = new List<DLCData>();
			foreach (DLCData allDlc in DLCInfo.GetAllDlcs())
			{
				list.Add(allDlc);
			}
			for (int num = list.Count - 1; num >= 0; num--)
			{
				SpawnDlcLabel(list[num]);
			}
		}

		private void SpawnDlcLabel(DLCData data)
		{
			DLCLabel dLCLabel = Instantiate(prefab, base.transform);
			dLCLabel.Set(data);
		}
	}
}

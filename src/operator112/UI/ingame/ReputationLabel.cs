/*
 * Shows one reputation change entry: the incident title, or "???" when the title is empty, and the
 * signed change in green, red or the neutral color.
 */
namespace com.drarezo.operator112.UI.ingame
{
	using com.drarezo.operator112.UI.common;
	using com.drarezo.operator112.gamelogic;
	using TMPro;
	using UnityEngine;

	public class ReputationLabel : ListElement<ReputationInfo>
	{
		[SerializeField]
		private TextMeshProUGUI incidentName;

		[SerializeField]
		private TextMeshProUGUI reputationChange;

		[SerializeField]
		private Color colorAdd = Color.green;

		[SerializeField]
		private Color colorRemove = Color.red;

		[SerializeField]
		private Color neutral = new Color(13f, 240f, 190f);

		protected override void UpdateElementData(ReputationInfo element)
		{
			if (string.IsNullOrEmpty(element.sceneTitle))
			{
				Debug.LogWarning("Scene title is empty in reputationInfo, incidentName will be set to ???");
				incidentName.text = "???";
			}
			else
			{
				incidentName.text = element.sceneTitle;
			}
			// A positive change is shown as-is with a "+" prefix. Zero and negative changes are
			// cast to int, so -2.7 is shown as "-2". Zero uses the neutral color.
			if (element.changeReputation > 0f)
			{
				reputationChange.text = $"+{element.changeReputation}";
				reputationChange.color = colorAdd;
			}
			else
			{
				reputationChange.text = ((int)element.changeReputation).ToString();
				reputationChange.color = element.changeReputation == 0f ? neutral : colorRemove;
			}
		}
	}
}

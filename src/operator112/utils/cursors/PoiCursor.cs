/*
 * Tints the placement icon's sprite: full white when placement is allowed and grey at half of each
 * colour channel when it is not, with alpha kept at 1.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using JetBrains.Annotations;
using UnityEngine;

namespace com.drarezo.operator112.utils.cursors
{
	public class PoiCursor : MonoBehaviour, ICursor
	{
		[SerializeField] private SpriteRenderer spriteRenderer;
		
		private readonly Color activeColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		private readonly Color inActiveColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);

		public void Activate()
		{
			spriteRenderer.color = activeColor;
		}

		public void Deactivate()
		{
			spriteRenderer.color = inActiveColor;
		}
	}
}

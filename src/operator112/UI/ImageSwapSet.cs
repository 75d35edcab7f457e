using System;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI
{
	/// <summary>
	/// One image and the two sprites it swaps between on hover.
	/// </summary>
	[Serializable]
	public class ImageSwapSet
	{
		public Image Image;
		public Sprite defaultSprite;
		public Sprite onHoverSprite;
	}
}

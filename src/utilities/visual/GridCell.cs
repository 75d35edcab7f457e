using UnityEngine;

namespace com.drarezo.utilities.visual
{
	/// <summary>
	/// One cell of a map grid: its sprite and, through MpbTransform, its shader layers. Init runs
	/// on every spawn, also for cells reused from the pool, but sets up only once.
	/// </summary>
	public class GridCell : MpbTransform
	{
		public SpriteRenderer Sprite;

		public bool wasInit;

		public virtual void Init()
		{
			if (wasInit)
			{
				return;
			}
			wasInit = true;
			Sprite = GetComponent<SpriteRenderer>();
			if (Sprite == null)
			{
				Sprite = gameObject.AddComponent<SpriteRenderer>();
			}
			CollectChilds();
		}
	}
}

/*
 * Debug cursor for starting fires. A right click stores the fire-grid cell under the click, and a
 * right double click starts AddFire on the last stored cell with 10f and true. Escape removes it
 * from the click handlers.
 */
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.updates;
using com.drarezo.utilities;
using UnityEngine;

namespace com.drarezo.operator112.utils.cursors
{
	public class FireBurnCursor : IMapClickHandler, IUpdatable
	{
		/// <summary>
		/// This stays at (0, 0) until the first right click, so a double click before that ignites
		/// that cell.
		/// </summary>
		private Vector2Int lastIgniteCell;

		public FireBurnCursor()
		{
		}

		public void CustomUpdate()
		{
			if (InputManager.GetKeyDown(KeyCode.Escape) && GameManager.instance.userInput.ClickHandlers.Contains(this))
			{
				Debug.Log("Fire cursors stopped");
				GameManager.instance.userInput.ClickHandlers.Remove(this);
			}
		}

		public UpdateCategory GetUpdateCategory()
		{
			return UpdateCategory.MAP_UNITS;
		}

		public bool OnRightClick(Vector3 clickPosition)
		{
			var grid = GameManager.instance.GridsParent.FireGrid;
			Vector2Int cellIndex = grid.FireGridCell(clickPosition);

			lastIgniteCell = cellIndex;
			return true;
		}

		public bool OnRightDoubleClick()
		{
			var grid = GameManager.instance.GridsParent.FireGrid;
			// Uses the cell stored by the preceding single click, since the double-click callback
			// receives no position.
			var position = lastIgniteCell;

			CoroutineRunner.instance.StartCoroutine(grid.AddFire(position.x, position.y, 10f, true));
			return true;
		}

		public bool OnLeftClick(Vector3 clickPosition)
		{
			return true;
		}

		public bool OnLeftDoubleClick()
		{
			return true;
		}
	}
}

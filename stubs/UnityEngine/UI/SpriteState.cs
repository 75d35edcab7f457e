// Stand-in for UnityEngine.UI's SpriteState: the per-state sprites of a Selectable, which the game only copies around.
using System;

namespace UnityEngine.UI
{
	[Serializable]
	public struct SpriteState
	{
	}
}

/*
 * Editor asset tying a face atlas to a string id; FacesDatabase pools all atlases that share an
 * id.
 */
using UnityEngine;
using UnityEngine.U2D;

namespace com.drarezo.operator112.gamelogic.people
{
	[CreateAssetMenu(fileName = "FacesSet", menuName = "ScriptableObjects/Faces By ID")]
	public class FacesById : ScriptableObject
	{
		public string id;
		public SpriteAtlas atlas;
	}
}

/*
 * Serializable records edited in the Unity inspector: an icon for each hint type, a default icon
 * for each scene-type flag set, and a named sprite list. SceneTypeIcons searches these records.
 */
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.incidents;
using UnityEngine;

namespace com.drarezo.operator112.UI.ingame
{
  [System.Serializable]
  public class SceneTypeAssets
  {
    public HintType hintType;
    public Sprite symbolIcons;
    public bool isTemporary;
  }
  
  [System.Serializable]
  public class SceneTypeDefaultSprite
  {
    public Scene.SceneType sceneType;
    public Sprite symbolIcon;
  }
  [System.Serializable]
  public class StringToListSprite
  {
    public List<Sprite> list;
    public string name;
  }
}

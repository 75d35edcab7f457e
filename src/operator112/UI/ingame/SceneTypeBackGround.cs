/*
 * An asset holding the sprites for one scene type and background type. Each getter returns the
 * zombie variant when one is requested and assigned, and otherwise the normal sprite.
 */
using com.drarezo.operator112.gamelogic.incidents;
using Pathfinding;
using UnityEngine;

namespace com.drarezo.operator112.UI.ingame
{
  [CreateAssetMenu(fileName = "SceneTypeBackGround", menuName = "ScriptableObjects/SceneTypeBackGround")]
  public class SceneTypeBackGround:ScriptableObject
  {
    public EBackgroundType backgroundType;
    /// <summary>
    /// SceneTypeIcons matches this field by exact equality, so the entire flag combination must
    /// match.
    /// </summary>
    [EnumFlag]
    public Scene.SceneType sceneType;
    [SerializeField] private Sprite background;
    [SerializeField] private Sprite InGameUIBottom;
    [SerializeField] private Sprite zombieBg;
    [SerializeField] private Sprite zombieNotification;

    public Sprite GetBackground(bool isZombie)
    {
      // If no zombie sprite is assigned, the normal background is used instead.
      if(isZombie==true && zombieBg!= null)
      {
        return zombieBg;
      }
      return background;
    }
    public Sprite GetNotification(bool isZombie)
    {
      if (isZombie == true && zombieNotification!= null)
      {
        return zombieNotification;
      }
      return InGameUIBottom;
    }
  }
}

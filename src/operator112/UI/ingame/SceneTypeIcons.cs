/*
 * Lookup tables that map hint types, scene-type flags, background types and names to sprites. Each
 * lookup scans a list and returns the first match in list order, falling back to the default
 * values when nothing matches. The background getters return a SceneTypeBackGround's main
 * background, and the InGame variants return its notification sprite. Named override background
 * lists keep the background at index 0 and the in-game sprite at index 1.
 */
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.incidents;
using UnityEngine;
namespace com.drarezo.operator112.UI.ingame
{
  [CreateAssetMenu(fileName = "SceneTypeIcons", menuName = "ScriptableObjects/SceneTypeIcons")]
  public class SceneTypeIcons : ScriptableObject
  {
    public SceneTypeAssets defaultIconsValue;
    public List<SceneTypeDefaultSprite> ListSceneTypeDefaultSprite;
    public SceneTypeBackGround defaultBackgroundValue;

    public List<StringToListSprite> ListStringToListSprite;
    public List<StringToListSprite> ListStringToListSpriteBackGround;
    public List<SceneTypeBackGround> listSceneTypeBackGround=new List<SceneTypeBackGround>();
    public List<SceneTypeAssets> listSceneTypeAssets = new List<SceneTypeAssets>();

    /// <summary>
    /// The first entry with a matching hintType wins; with no match, the default icon is returned.
    /// </summary>
    public Sprite GetIcons(HintType hintType)
    {
        for(int i = 0; i < listSceneTypeAssets.Count; i++)
        {
          if (listSceneTypeAssets[i].hintType == hintType)
          {
            return listSceneTypeAssets[i].symbolIcons;
          }
        }
      return defaultIconsValue.symbolIcons;
    }
    public Sprite GetBackground(Scene.SceneType sceneType,bool isZombie, out EBackgroundType backgroundType)
    {
      // A SEARCH scene drops CHECK_REPORTED_SITUATION before matching, so
      // SEARCH|CHECK_REPORTED_SITUATION finds an entry configured as SEARCH alone.
      if ((sceneType & Scene.SceneType.SEARCH) == Scene.SceneType.SEARCH)
      {
        sceneType &= ~Scene.SceneType.CHECK_REPORTED_SITUATION;
      }
      for (int i = 0; i < listSceneTypeBackGround.Count; i++)
      {
        if (listSceneTypeBackGround[i].sceneType == sceneType)
        {
          backgroundType = listSceneTypeBackGround[i].backgroundType;
          return listSceneTypeBackGround[i].GetBackground(isZombie);
        }
      }
      backgroundType = defaultBackgroundValue.backgroundType;
      return defaultBackgroundValue.GetBackground(isZombie);
    }
    /// <summary>
    /// No flags are stripped here, so sceneType must equal an entry's flags exactly.
    /// </summary>
    public Sprite GetBackgroundInGame(Scene.SceneType sceneType,bool isZombie, out EBackgroundType backgroundType)
    {
      for (int i = 0; i < listSceneTypeBackGround.Count; i++)
      {
        if (listSceneTypeBackGround[i].sceneType == sceneType)
        {
          backgroundType = listSceneTypeBackGround[i].backgroundType;
          return listSceneTypeBackGround[i].GetNotification(isZombie);
        }
      }
      backgroundType = defaultBackgroundValue.backgroundType;
      return defaultBackgroundValue.GetNotification(isZombie);
    }
    
    /// <summary>
    /// Only the background type is matched here; sceneType plays no part in choosing the entry.
    /// </summary>
    public Sprite GetBackgroundByTpe(Scene.SceneType sceneType, EBackgroundType backgroundType,bool isZombie)
    {
      for (int i = 0; i < listSceneTypeBackGround.Count; i++)
      {
        if (listSceneTypeBackGround[i].backgroundType == backgroundType)
        {
          return listSceneTypeBackGround[i].GetBackground(isZombie);
        }
      }
      backgroundType = defaultBackgroundValue.backgroundType;
      return defaultBackgroundValue.GetBackground(isZombie);
    }
    
    public Sprite GetBackgroundInGameByTpe(Scene.SceneType sceneType, EBackgroundType backgroundType,bool isZombie)
    {
      for (int i = 0; i < listSceneTypeBackGround.Count; i++)
      {
        if (listSceneTypeBackGround[i].backgroundType == backgroundType)
        {
          return listSceneTypeBackGround[i].GetNotification(isZombie);
        }
      }
      backgroundType = defaultBackgroundValue.backgroundType;
      return defaultBackgroundValue.GetNotification(isZombie);
    }
    public Sprite GetDefaultSymbolIcons()
    {
      return defaultIconsValue.symbolIcons;
    }
    /// <summary>
    /// One list is reused by every call, so a caller gets the same instance, which the next call
    /// clears.
    /// </summary>
    private List<Sprite> result = new List<Sprite>();
    public List<Sprite> GetDefaultSymbolIcons(Scene.SceneType sceneType)
    {
      result.Clear();
      for (int i = 0; i < ListSceneTypeDefaultSprite.Count; i++)
      {
        // An entry is included when all of its flags are set in sceneType. For example, A|B
        // matches entries A, B and A|B, but not A|C.
        if((sceneType& ListSceneTypeDefaultSprite[i].sceneType)== ListSceneTypeDefaultSprite[i].sceneType)
        {
          result.Add(ListSceneTypeDefaultSprite[i].symbolIcon);
        }
      }

      // When no entry matches, the result holds only the default icon.
      if(result== null|| result.Count==0)
      {
        result.Add(defaultIconsValue.symbolIcons);
      }
      return result;
      
    }
    /// <summary>
    /// A match returns the stored list itself; an unknown name gives a new empty list.
    /// </summary>
    public List<Sprite> GetOverideIcon(string overideIconsNames)
    {
      for (int i = 0; i < ListStringToListSprite.Count; i++)
      {
        if (ListStringToListSprite[i].name == overideIconsNames)
        {
          return ListStringToListSprite[i].list;
        }
      }
      return new List<Sprite>();
    }
    public Sprite GetOverideIconBackGround(string overideIconsNames)
    {
      for (int i = 0; i < ListStringToListSpriteBackGround.Count; i++)
      {
        if (ListStringToListSpriteBackGround[i].name == overideIconsNames)
        {
          // Index 0 holds the background; an empty list or an unknown name gives null.
          if (ListStringToListSpriteBackGround[i].list.Count > 0)
          {
            return ListStringToListSpriteBackGround[i].list[0];
          }
          else
          {
            return null;
          }
        }
      }
      return null;
    }
    public Sprite GetOverideIconBackGroundInGame(string overideIconsNames)
    {
      for (int i = 0; i < ListStringToListSpriteBackGround.Count; i++)
      {
        if (ListStringToListSpriteBackGround[i].name == overideIconsNames)
        {
          // Index 1 holds the in-game sprite, so the list needs at least two entries, otherwise
          // null is returned.
          if (ListStringToListSpriteBackGround[i].list.Count>1)
          {
            return ListStringToListSpriteBackGround[i].list[1];
          }
          else
          {
            return null;
          }
        }
      }
      return null;
    }
  }
}

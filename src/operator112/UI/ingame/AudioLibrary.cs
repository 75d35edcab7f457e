/*
 * Maps path strings to audio clips for lookup by key. The first Get or GetAll builds a dictionary
 * from listAudio, and Dictionary.Add throws if two entries share a path. Entries flagged loadLaisy
 * are loaded through Resources.Load on first Get and released again by ClearLaiseAudio.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace com.drarezo.operator112.UI.ingame
{
  [CreateAssetMenu(fileName = "AudioLibrary", menuName = "ScriptableObjects/AudioLibrary")]
  public class AudioLibrary : ScriptableObject
  {
    [Serializable]
    public class StringToAuio
    {
      public string path;
      public AudioClip audioClip;
      public bool loadLaisy;
    }
    
    
    [SerializeField] public List<StringToAuio> listAudio;
    private Dictionary<string, StringToAuio> dictionary;
    /// <summary>
    /// When true, ClearLaiseAudio also asks Resources to unload every unused asset.
    /// </summary>
    public static bool UnloadUnusedAssetsOnClearLaiseAudio = false;
    
    /// <summary>
    /// Iterates the dictionary, which only MyInit builds, so Get or GetAll must have run first.
    /// </summary>
    public void ClearLaiseAudio()
    {
      foreach(var p in dictionary)
      {
        if(p.Value.loadLaisy)
        {
          Resources.UnloadAsset(p.Value.audioClip);
          p.Value.audioClip = null;
        }
      }

      if(UnloadUnusedAssetsOnClearLaiseAudio)
      {
        Resources.UnloadUnusedAssets();
      }
    }
    
    
    
    private void MyInit()
    {
      if(dictionary == null)
      {
        dictionary = new Dictionary<string, StringToAuio>();
        for(int i = 0; i < listAudio.Count; i++)
        {
          dictionary.Add(listAudio[i].path,listAudio[i]);
        }
      }
    }

    public AudioClip Get(string key)
    {
      MyInit();
      if (dictionary.ContainsKey(key))
      {
        if(dictionary[key].loadLaisy && dictionary[key].audioClip == null)
        {
          Debug.Log("tryingGetingAudio");
          dictionary[key].audioClip = Resources.Load<AudioClip>(dictionary[key].path);
          if(dictionary[key].audioClip == null)
          {
            Debug.LogError("dictionary[key].audioClip !=null key="+key);
          }
        }
        return dictionary[key].audioClip;
      }
      Debug.LogWarning("dictionary not contains key key="+key);
      return null;
    }

    /// <summary>
    /// Matches by prefix straight from listAudio, so the prefix "a/" selects "a/b". It returns each
    /// clip as currently stored, without the lazy loading that Get performs.
    /// </summary>
    public AudioClip[] GetAll(string startPath)
    {
      MyInit();
      List<AudioClip> l = new List<AudioClip>();
      for (int i = 0; i < listAudio.Count; i++)
      {
        if (listAudio[i].path.StartsWith(startPath))
        {
          l.Add(listAudio[i].audioClip);
        }
      }

      if (l.Count == 0)
      {
        Debug.LogWarning("getAll return 0 sounds");
      }
      
      return l.ToArray();
    }
    
  }
}

/*
 * World-space counterpart of PersonImage using SpriteRenderers: sets the head sprite and shows the
 * hat and mask renderers only when their sprites are non-null. Instances are spawned from the
 * prefab database by name.
 */
#region

using com.drarezo.operator112.gamelogic.people;
using com.drarezo.utilities;

using UnityEngine;
using UnityEngine.UI;

#endregion

public class PersonSprite : MonoBehaviour
{
  public SpriteRenderer HeadSprite;
  public SpriteRenderer HatSprite;
  public SpriteRenderer MaskSprite;

  public void Init(PersonDetails info)
  {
    HeadSprite.sprite = info.Photo;
    HeadSprite.gameObject.SetActive(true);

    var hat = info.Hat;
    if (hat.sprite != null)
    {
      HatSprite.sprite = info.Hat.sprite;
      HatSprite.gameObject.SetActive(true);
    }
    else
    {
      HatSprite.gameObject.SetActive(false);
    }

    // Unlike the UI version, there is no DLC check and no fallback second mask here.
    if (info.MaskSprite != null)
    {
      MaskSprite.sprite = info.MaskSprite;
      MaskSprite.gameObject.SetActive(true);
    }
    else
    {
      MaskSprite.gameObject.SetActive(false);
    }
  }


  public const string prefabName = "PersonSprite";

  public static PersonSprite NewSprite()
  {
    var spawnedGameObject = MonoBehaviourSingleton<PrefabsDatabase>.instance.Spawn(prefabName);

    return spawnedGameObject.GetComponent<PersonSprite>();
  }
}

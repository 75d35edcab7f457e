/*
 * Shows a person's portrait as UI Images: the head is always shown, and the hat and mask layers
 * are switched off when no sprite is given. Instances are spawned from the prefab database by
 * name.
 */
#region

using com.drarezo.operator112.gamelogic.people;
using com.drarezo.utilities;

using UnityEngine;
using UnityEngine.UI;

#endregion

public class PersonImage : MonoBehaviour
{
  public Image HeadImage;
  public Image HatImage;
  public Image MaskImage;

  public void Init(PersonDetails info)
  {
    Init(info.Photo, info.Hat.sprite, info.MaskSprite, info.MaskSprite2);
  }


  public const string prefabName = "PersonImage";

  public void Init(Sprite headSprite, Sprite hatSprite, Sprite maskSprite, Sprite maskSprite2)
  {
    HeadImage.sprite = headSprite;
    HeadImage.gameObject.SetActive(true);

    if (hatSprite != null)
    {
      HatImage.sprite = hatSprite;
      HatImage.gameObject.SetActive(true);
    }
    else
    {
      HatImage.gameObject.SetActive(false);
    }

    // The first mask is used only when DLCInfo enables masks; otherwise the second mask, if
    // present, takes over. For example, with masks off and both sprites set, maskSprite2 is shown.
    if (maskSprite != null && com.drarezo.utilities.dlc.DLCInfo.MASKS)
    {
      MaskImage.sprite = maskSprite;
      MaskImage.gameObject.SetActive(true);
    }
    else if (maskSprite2 != null)
    {
      MaskImage.sprite = maskSprite2;
      MaskImage.gameObject.SetActive(true);
    }
    else
    {
      MaskImage.gameObject.SetActive(false);
    }
  }


  public static PersonImage NewImage()
  {
    var spawnedGameObject = MonoBehaviourSingleton<PrefabsDatabase>.instance.Spawn(prefabName);

    return spawnedGameObject.GetComponent<PersonImage>();
  }
}

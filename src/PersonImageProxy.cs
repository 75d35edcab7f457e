/*
 * Lazily spawns one PersonImage under a holder, or under itself, on the first Init. It fills the
 * image from person details or raw sprites and hands it to PrefabsDatabase.Despawn when this
 * object is destroyed.
 */
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.utilities;

using UnityEngine;

public class PersonImageProxy : MonoBehaviour
{
  public PersonDetails PersonDetails { get; private set; }

  private PersonImage personImage;
  [SerializeField]
  private Transform photoHolder;

  public void Init(PersonDetails info)
  {
    if (personImage == null)
    {
      personImage = PersonImage.NewImage();

      if (photoHolder == null)
      {
        personImage.transform.SetParent(transform, false);
      }
      else
      {
        personImage.transform.SetParent(photoHolder, false);
      }

      // First sibling puts the portrait behind the holder's other children; the zeroed offsets and
      // unit scale then make it fill its anchor area.
      personImage.transform.SetAsFirstSibling();

      var personImageRectTransform = personImage.GetComponent<RectTransform>();
      personImageRectTransform.offsetMin = v2zero;
      personImageRectTransform.offsetMax = v2zero;
      personImageRectTransform.localScale = v3one;
    }

    if (info != null)
    {
      PersonDetails = info;
      personImage.Init(info);
    }
  }

  public void ToggleImage(bool toggle)
  {
    if (personImage != null)
    {
      personImage.gameObject.SetActive(toggle);
    }
  }

  public void Init(Sprite headSprite, Sprite hatSprite, Sprite maskSprite)
  {
    // Init(null) only ensures the image exists; PersonDetails keeps whichever person was last set.
    Init(null);
    personImage.Init(headSprite, hatSprite, maskSprite, null);
  }

  public static readonly Vector2 v2zero = Vector2.zero;

  public static readonly Vector3 v3one = Vector3.one;

  void OnDestroy()
  {
    if (personImage != null)
    {
      PrefabsDatabase.Despawn(personImage.gameObject);
    }
  }
}

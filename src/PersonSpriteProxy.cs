/*
 * Owns one lazily spawned PersonSprite, parented under a holder or itself, and layers its
 * renderers above a given sorting order. The sprite is despawned when the proxy is destroyed.
 */
#region


using com.drarezo.operator112.gamelogic.people;
using com.drarezo.utilities;

using UnityEngine;

#endregion

public class PersonSpriteProxy : MonoBehaviour
{
  private PersonSprite personSprite;
  [SerializeField]
  private Transform photoHolder;

  public void Init(PersonDetails info, int? sortingOrder = null)
  {
    if (personSprite == null)
    {
      personSprite = PersonSprite.NewSprite();

      if (photoHolder == null)
      {
        personSprite.transform.SetParent(transform, false);
      }
      else
      {
        personSprite.transform.SetParent(photoHolder, false);
      }
      personSprite.transform.SetAsFirstSibling();

      // The sorting order is applied only when the sprite is first created; later Init calls
      // ignore the argument.
      if (sortingOrder != null)
      {
        SetSortingOrder((int)sortingOrder);
      }
    }


    personSprite.Init(info);
  }

  public void SetSortingOrder(int sortingOrder)
  {
    if (personSprite != null && personSprite.HeadSprite != null)
    {
      // A base of 10 gives head 11, hat 12 and mask 13, so the mask draws over the hat and the hat
      // over the head.
      personSprite.HeadSprite.sortingOrder = sortingOrder + 1;
      personSprite.HatSprite.sortingOrder = sortingOrder + 2;
      personSprite.MaskSprite.sortingOrder = sortingOrder + 3;
    }
  }

  public void RemoveFace()
  {
    if (personSprite != null)
    {
      Destroy(personSprite.gameObject);
    }
  }

  void OnDestroy()
  {
    if (personSprite != null)
    {
      PrefabsDatabase.Despawn(personSprite.gameObject);
    }
  }
}

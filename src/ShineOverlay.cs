/*
 * Animates a shine on a per-instance copy of the Image material by pushing ShineLocation and
 * ShineWidth into the shader's _Location and _Width every frame.
 */
#region

using System.Linq;

using UnityEngine;
using UnityEngine.UI;

#endregion

[RequireComponent(typeof(Image))]
public class ShineOverlay : MonoBehaviour
{
  private Image image;

  public float ShineLocation;

  public float ShineWidth;
  private bool shouldBeDestroyed = false;

  private void Start()
  {
    image = GetComponent<Image>();
    //create new Material for hadrLimitation bttton from material that already exist
    image.material = Instantiate(image.material);
  }

  private int LocPropertyID = Shader.PropertyToID("_Location");
  private int LocWidthID = Shader.PropertyToID("_Width");

  // Update is called once per frame
  private void Update()
  {
    image.material.SetFloat(LocPropertyID, ShineLocation);
    image.material.SetFloat(LocWidthID, ShineWidth);

    image.enabled = false;
    image.enabled = true;

    // AnimationEnded only sets a flag, so destruction happens on the next Update, after that
    // frame's values are pushed.
    if (shouldBeDestroyed)
    {
      Destroy(gameObject);
    }
  }

  public void AnimationEnded()
  {
    shouldBeDestroyed = true;
  }
}

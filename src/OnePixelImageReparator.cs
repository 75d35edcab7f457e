/*
 * After the first frame ends, shifts this RectTransform's anchored x in 0.1 steps until its
 * bottom-left world corner lies within 0.1 of a whole number. If no step gets there, it restores
 * the original position and logs a warning. Update separately records that corner's x into a
 * public field every frame.
 */
using UnityEngine;
using System.Collections;



public class OnePixelImageReparator : MonoBehaviour {

    // Use this for initialization
    IEnumerator Start () {

        yield return new WaitForEndOfFrame();

        RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
        
        Vector3[] tabOrginal = new Vector3[4];
        rectTransform.GetWorldCorners(tabOrginal);

        var tab = new Vector3[4];

        bool done = false;

        Vector2 orginalAnchorposition = rectTransform.anchoredPosition;

        const float pricision = 1; 
        const float epsilon = 0.1f;  
        // With precision 1, i runs from -10 to 10, so the offsets tried are -1.0 to +1.0. Each
        // pass tests the current position before applying the next offset, so the unshifted
        // position is tested first.
        for (int i = -10 * (int)pricision; i <= 10 * (int)pricision; i++)
        {

            rectTransform.GetWorldCorners(tab);

            if (Mathf.Min
                    (
                        Mathf.Abs((tab[0].x - Mathf.Floor(tab[0].x))),
                        Mathf.Abs(Mathf.Ceil(tab[0].x) - tab[0].x)
                    ) < epsilon
                )
            {
                done = true;
                break;
            }

            offset = i * (0.1f / pricision);
            // Nudges the original anchored x by the offset.
            rectTransform.anchoredPosition = new Vector2(orginalAnchorposition.x + offset, rectTransform.anchoredPosition.y);
        }

        if (done == false)
        {
            rectTransform.anchoredPosition = orginalAnchorposition;
            Debug.LogWarning("OnePixelImageReparator notDone", this.gameObject);
        }
    }

    private void Update()
    {
        RectTransform rectTransform = gameObject.GetComponent<RectTransform>();

        Vector3[] tab = new Vector3[4];
        rectTransform.GetWorldCorners(tab);

        tab4_0x = tab[0].x;
    }
    public float tab3_0x;
    public float offset;
    public float tab4_0x;
}

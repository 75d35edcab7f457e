/*
 * Draws an incident or scene type badge from a background sprite and one, two or three symbol
 * sprites, each kind in its own prepared container. The Incident and Scene overloads both reduce
 * to the ResponseSceneTypeIcons overload. That overload skips drawing when the value equals the
 * last one drawn, and disabling clears this memory so the next update after re-enabling always
 * draws. Each symbol is sized to its sprite's native size, then scaled by a factor that shrinks as
 * more symbols share the badge, times changeSize.
 */
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.UI.ingame;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.common
{
    public class UISceneIcon : MonoBehaviour
    {
        
        [SerializeField] private Image background;
        [SerializeField] private Image frame;
        /// <summary>
        /// Index 0 is the one-symbol container, 1 the two-symbol and 2 the three-symbol.
        /// </summary>
        [SerializeField] private GameObject[] SymbolContainers;
        /// <summary>
        /// Symbols[0] serves one symbol, 1 and 2 serve two, and 3 to 5 serve three; six entries are
        /// needed because Symbols[4] and Symbols[5] are positioned on every draw.
        /// </summary>
        [SerializeField] private Image[] Symbols;
        [SerializeField] private bool inGame;
        /// <summary>
        /// Multiplies both the symbol scale and the fixed symbol offsets.
        /// </summary>
        [SerializeField] private float changeSize=1f;
        /// <summary>
        /// Nullable so that the first update always draws.
        /// </summary>
        private Scene.ResponseSceneTypeIcons? lastRespons = null;
        private const bool  overidePositionFromCode  = true;
        public void UpdateIcon(Incident incident)
        {
            var respons = incident.GetSceneTypeIcon();
            UpdateIcon(respons);
        }

        public void UpdateIcon(Scene scene)
        {
            var respons = scene.GetSceneTypeIcon();
            UpdateIcon(respons);
        }

        private void OnDisable()
        {
            this.lastRespons = null;
        }

        public void UpdateIcon(Scene.ResponseSceneTypeIcons respons)
        {
            if (lastRespons.HasValue)
            {
                // Uses the type's Equals, so an equal value passed again changes nothing.
                if (lastRespons.Value.Equals(respons))
                {
                    return;
                }
            }
            lastRespons = respons;
            
            if (inGame)
            {
                background.sprite =    respons.backGroundInGame;
            }
            else
            {
                background.sprite = respons.backGround;    
            }
            
            background.preserveAspect = true;
            
            // Hiding every container first keeps a previous badge's container from staying visible
            // when the symbol count changes.
            foreach (var t in SymbolContainers)
            {
                t.SetActive(false);
            }

            if (respons.backgroundType == EBackgroundType.one)
            {
                SymbolContainers[0].gameObject.SetActive(true);
                Symbols[0].sprite = respons.symbolIcons[0];
                Symbols[0].SetNativeSize ();
                // Example: a 40x40 native sprite with changeSize 1 becomes 32x32; with changeSize
                // 1.5 the factor is 1.2, giving 48x48.
                var val = 0.8f;
                val = val*changeSize;
                Symbols[0].rectTransform.sizeDelta = new Vector2(Symbols[0].rectTransform.sizeDelta.x*val,Symbols[0].rectTransform.sizeDelta.y*val);

            }
            else if(respons.backgroundType == EBackgroundType.two)
            {
                SymbolContainers[1].gameObject.SetActive(true);
                Symbols[1].sprite = respons.symbolIcons[0];
                Symbols[2].sprite = respons.symbolIcons[1];
                Symbols[1].SetNativeSize ();
                Symbols[2].SetNativeSize ();
                // The two-symbol factor 0.6 turns a 40x40 native sprite into 24x24 at changeSize
                // 1.
                var val = 0.6f;
                val = val*changeSize;
                Symbols[1].rectTransform.sizeDelta = new Vector2(Symbols[1].rectTransform.sizeDelta.x*val,Symbols[1].rectTransform.sizeDelta.y*val);
                Symbols[2].rectTransform.sizeDelta = new Vector2(Symbols[2].rectTransform.sizeDelta.x*val,Symbols[2].rectTransform.sizeDelta.y*val);
            }
            else if(respons.backgroundType == EBackgroundType.three)
            {
                SymbolContainers[2].gameObject.SetActive(true);
                // The first icon goes to Symbols[4] and the third to Symbols[5], the two placed
                // below; the second goes to Symbols[3], whose position is not set here.
                Symbols[3].sprite = respons.symbolIcons[1];
                Symbols[4].sprite = respons.symbolIcons[0];
                Symbols[5].sprite = respons.symbolIcons[2];
                Symbols[3].SetNativeSize ();
                Symbols[4].SetNativeSize ();
                Symbols[5].SetNativeSize ();
                // The three-symbol factor 0.5 turns a 40x40 native sprite into 20x20 at changeSize
                // 1.
                var val=0.5f;
                val = val*changeSize;
                Symbols[3].rectTransform.sizeDelta = new Vector2(Symbols[3].rectTransform.sizeDelta.x*val,Symbols[3].rectTransform.sizeDelta.y*val);
                Symbols[4].rectTransform.sizeDelta = new Vector2(Symbols[4].rectTransform.sizeDelta.x*val,Symbols[4].rectTransform.sizeDelta.y*val);
                Symbols[5].rectTransform.sizeDelta = new Vector2(Symbols[5].rectTransform.sizeDelta.x*val,Symbols[5].rectTransform.sizeDelta.y*val);
            }
            
            // Runs for every badge type; at changeSize 1 the pair sits at x ±15.25, y -9, and at
            // changeSize 2 at ±30.5, -18.
            Symbols[5].rectTransform.anchoredPosition = new Vector2(15.25f*changeSize, -9*changeSize);
            Symbols[4].rectTransform.anchoredPosition = new Vector2(-15.25f*changeSize, -9*changeSize);
        }
    }
}

/*
 * Gives its object a selection glow child. On Awake it instantiates the assigned glow prefab, or
 * one loaded from Resources when none is assigned, parents it here and zeroes its size delta.
 */
using UnityEngine;

namespace com.drarezo.operator112.UI.management
{
    public class SelectionGlowProxy : MonoBehaviour
    {
        public GameObject selectionGlow;

        public GameObject glowGO;

        string glowPrefabPath = "Graphics/UI/Prefabs/SelectionGlow";


        private void Awake()
        {
            Init();
        }

        public void Init()
        {
            if (selectionGlow == null)
            {
                selectionGlow = Resources.Load<GameObject>(glowPrefabPath);
            }
            // Each call to Init creates another glow instance.
            glowGO = GameObject.Instantiate(selectionGlow);
            glowGO.name = selectionGlow.name;
            glowGO.transform.SetParent(gameObject.transform, false);
            glowGO.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 0);
        }
    }
}

/*
 * Blocks game key input while the attached TMP input field is selected and unlocks it when editing
 * ends or the field loses focus.
 */
using com.drarezo.operator112.managers_;
using TMPro;
using UnityEngine;

namespace com.drarezo.operator112.UI
{
    [RequireComponent(typeof(TMP_InputField))]
    public class TmpInputFiledKeyBlocker : MonoBehaviour
    {
        private TMP_InputField inputField;
        
        void Start()
        {
            inputField = GetComponent<TMP_InputField>();
            inputField.onSelect.AddListener(BlockKeyWhenInputFieldSelected);
            // Both end-edit and deselect unlock, so the lock is released whichever of the two
            // events fires.
            inputField.onEndEdit.AddListener(UnlockKeyWhenInputFiledDeselected);
            inputField.onDeselect.AddListener(UnlockKeyWhenInputFiledDeselected);
        }


        private void BlockKeyWhenInputFieldSelected(string text)
        {
            InputManager.BlockKeyInputByInputField(inputField);
        }
        
        
        private void UnlockKeyWhenInputFiledDeselected(string text)
        {
            InputManager.UnlockKeyInput();
        }
    }
}

/*
 * One dropdown row. Set fills the row's text, size and color and stores the event that
 * ButtonAction, the Label click hook, invokes. Set must run before the first click.
 */
using com.drarezo.operator112.gamelogic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.dropdown
{
    public class DropdownElement : Label
    {
        public Text optionName;

        private UnityEvent buttonEvent;

        public void Set(string option, UnityEngine.Color color, int fontSize, UnityEvent e)
        {
            optionName.text = option;
            optionName.fontSize = fontSize;
            optionName.color = color;
            buttonEvent = e;
        }

        protected override void ButtonAction()
        {
            buttonEvent.Invoke();
        }
    }
}

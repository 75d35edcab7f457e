/*
 * Dispatcher label whose click handler is replaced with an empty one.
 */
using com.drarezo.operator112.gamelogic;
using UnityEngine;
using UnityEngine.UI;
using com.drarezo.operator112.gamelogic.dispatchers;
using TMPro;

namespace com.drarezo.operator112.UI.management
{
    public class DispatcherShopLabel : DispatcherLabelOld 
    {
        protected override void ButtonAction()
        {

        }
    }
}

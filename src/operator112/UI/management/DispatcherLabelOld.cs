/*
 * A Label that stores a Dispatcher reference set through SetDispatcher, next to a dispatcherName
 * text field it never fills.
 */
using com.drarezo.operator112.gamelogic.dispatchers;
using com.drarezo.operator112.UI.common;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.management
{
	public class DispatcherLabelOld : Label
	{
		public Dispatcher dispatcher;

        public Text dispatcherName;
		public void SetDispatcher(Dispatcher dispatcher)
		{
			this.dispatcher = dispatcher;
		}
	}
}

/*
 * Blocks while any reason flag is set: SetBlocking adds or removes reasons in a flag set and
 * raises blockingChange only when blocking flips. Init applies startBlockingReason once, on Awake
 * or on the first SetBlocking, whichever comes first.
 */
using System;
using UnityEngine;

namespace com.drarezo.operator112.UI.common {
	public class BlockingForReason: MonoBehaviour {
		[SerializeField] protected EButtonInteractableReson startBlockingReason = EButtonInteractableReson.None;

		private bool wasInit = false;
		protected EButtonInteractableReson buttonBlockReason;
		private event Action blockingChange;
		protected bool blocking = false;
		public bool Blocking => blocking;

		
		
		private void Awake() {
			Init();
		}

		private void Init() {
			if (wasInit) { return; }
			wasInit = true;
			SetBlocking(true, startBlockingReason);
		}
		
		
		public virtual void SetBlocking(bool _blocking, EButtonInteractableReson reason) {
			Init();
			if (_blocking) {
				buttonBlockReason |= reason;
			} else {
				buttonBlockReason &= ~(reason);
			}
			var work = blocking;
			// Blocking with A and B and then unblocking A keeps blocking until B is removed too.
			blocking = buttonBlockReason != EButtonInteractableReson.None;
			
			if (work != blocking) {
				blockingChange?.Invoke();
			}
		}
		
	}
}

/*
 * Drives a world-space tag for a district's merged scenes. It shows the scene count, unit counts
 * for each service, the assigned dispatcher's portrait and short dispatcher messages that hide
 * after a timer, and a click opens district info. SetDistrict must run first: it resets the
 * counters, subscribes to the district's DispatcherChanged and passes the district to the
 * add-dispatcher button. OnDestroy and CleanStaticLocal remove that subscription. Start shifts the
 * sorting order of the listed renderers by world position, and the dispatcher portrait is given
 * the same shifted order.
 */
using System.Collections;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.dispatchers;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.menu;
using com.drarezo.utilities;
using com.drarezo.utilities.dlc;
using com.drarezo.worldmaker.data;
using TMPro;
using UnityEngine;
using LocalizationEditor;

namespace com.drarezo.operator112.UI.ingame
{
	public class MergedSceneTag : MonoBehaviour, IClickable
	{
		private const int BASE_SPRITE_ORDER = 1000;

		[SerializeField]
		private TextMeshPro sceneCounter;
		[SerializeField]
		private TextMeshPro unitsPolice;
		[SerializeField]
		private TextMeshPro UnitsMedic;
		[SerializeField]
		private TextMeshPro unitsFire;

		[SerializeField]
		private GameObject unitsPoliceObj;
		[SerializeField]
		private GameObject unitsMedicObj;
		[SerializeField]
		private GameObject unitsFireObj;

		[SerializeField]
		private SpriteRenderer glow;
		[SerializeField]
		private GameObject dispatcherIcon;

		[SerializeField]
		private PersonSpriteProxy personSpriteProxy;
		[SerializeField]
		private MergedSceneTagAddDispatcher mergedSceneTagAddDispatcher;

		[SerializeField]
		private TooltipTrigger _tooltipTriggerAddDispatcher;

		[SerializeField]
		SpriteRenderer[] sortingOrder;
		[SerializeField]
		MeshRenderer[] sortingOrderText;
		[SerializeField]
		private TextMeshPro dispatcherSay;
		[SerializeField]
		private GameObject dispatcherSayGameObject;

		/// <summary>
		/// Handle of the running hide timer. It is null when no message is waiting to hide.
		/// </summary>
		private Coroutine cShowMessage;

		private District district;

		public void CleanStaticLocal()
		{
			district.DispatcherChanged -= SetDispatcher;
			mergedSceneTagAddDispatcher.CleanStaticLocal();
		}

		/// <summary>
		/// Builds the key from the message, so "x" becomes "text.radio.x_short". It then shows the
		/// bubble and restarts the 5-second timer, so each new message stays up for the full time.
		/// </summary>
		public void ShowMessage(string message)
		{
			string messageText = LEManager.Get("text.radio." + message + "_short");
			dispatcherSayGameObject.gameObject.SetActive(true);
			dispatcherSay.text = messageText;

			if (cShowMessage != null)
			{
				StopCoroutine(cShowMessage);
				cShowMessage = null;
			}
			cShowMessage = StartCoroutine(ShowMessageCorutine());
		}

		private IEnumerator ShowMessageCorutine()
		{
			yield return new WaitForSeconds(5f);
			dispatcherSayGameObject.gameObject.SetActive(false);
			cShowMessage = null;
		}

		/// <summary>
		/// Coroutines stop when the object is disabled. Hiding the bubble and clearing the handle
		/// here keeps the bubble from staying up with no timer after the object is enabled again.
		/// </summary>
		private void OnDisable()
		{
			if (cShowMessage != null)
			{
				StopCoroutine(cShowMessage);
			}
			dispatcherSayGameObject.gameObject.SetActive(false);
			cShowMessage = null;
		}

		private void Start()
		{
			// The offset is floor(x*100) + floor(z*10). For example, x=1.234 and z=5.67 give 123 +
			// 56 = 179, which is added to each renderer's set order.
			SetSpritesOrder(Mathf.FloorToInt(transform.position.x * 100) + Mathf.FloorToInt(transform.position.z * 10));
		}

		public void SetDistrict(District district)
		{
			InitializeTooltip();

			unitsPolice.text = "0";
			UnitsMedic.text = "0";
			unitsFire.text = "0";

			unitsPoliceObj.SetActive(false);
			unitsMedicObj.SetActive(false);
			unitsFireObj.SetActive(false);

			this.district = district;
			this.district.DispatcherChanged += SetDispatcher;

			mergedSceneTagAddDispatcher.SetDistrict(district);
		}

		private void SetSpritesOrder(int posModifier)
		{
			for (int i = 0; i < sortingOrder.Length; i++)
			{
				SpriteRenderer sp = sortingOrder[i];
				sp.sortingOrder = sp.sortingOrder + posModifier;
			}

			for (int i = 0; i < sortingOrderText.Length; i++)
			{
				MeshRenderer sp = sortingOrderText[i];
				sp.sortingOrder = sp.sortingOrder + posModifier;
			}

			// Reads the sorting order of the portrait's SpriteRenderer and passes it to the proxy.
			// When there is none, the proxy is left unchanged.
			int? orderInLayer = getSortingOrdderImage();
			if (orderInLayer != null)
			{
				personSpriteProxy.SetSortingOrder((int)orderInLayer);
			}
		}

		private void InitializeTooltip()
		{
			// The tooltip stays on until dispatchers are unlocked. If they are already unlocked,
			// it is switched off now; otherwise this waits for an UnlockedFeatures event.
			_tooltipTriggerAddDispatcher.SetTooltip(new TooltipText(LEManager.Get("text.descriptions.NOT AVAILABLE YET"), "#FFFFFF", 12f, TextAlignmentOptions.Left), "hide");
			if (LevelDataHelper.GetProgressData().dispatchersUnlocked)
			{
				_tooltipTriggerAddDispatcher.enabled = false;
				return;
			}
			ProgressData.UnlockedFeatures += DisableTooltipOnDispatcherAvailable;
		}

		/// <summary>
		/// Unlock events without dispatchers are ignored. The subscription is kept until OnDestroy.
		/// </summary>
		private void DisableTooltipOnDispatcherAvailable(ProgressData progressData)
		{
			if (!progressData.dispatchersUnlocked)
			{
				return;
			}
			_tooltipTriggerAddDispatcher.enabled = false;
		}

		private void OnDestroy()
		{
			ProgressData.UnlockedFeatures -= DisableTooltipOnDispatcherAvailable;
			district.DispatcherChanged -= SetDispatcher;
			district = null;
		}

		/// <summary>
		/// A null dispatcher hides the icon. Otherwise the portrait is built from the dispatcher's
		/// appearance at the current sorting order, which may be null.
		/// </summary>
		private void SetDispatcher(Dispatcher dispatcher)
		{
			if (dispatcher == null)
			{
				dispatcherIcon.SetActive(false);
			}
			else
			{
				dispatcherIcon.SetActive(true);

				int? orderInLayer = getSortingOrdderImage();
				personSpriteProxy.Init(dispatcher.appearance, orderInLayer);
			}
		}

		/// <summary>
		/// Logs an error and returns null when the proxy has no SpriteRenderer.
		/// </summary>
		private int? getSortingOrdderImage()
		{
			SpriteRenderer sp = personSpriteProxy.GetComponent<SpriteRenderer>();
			int? orderInLayer = null;
			if (sp != null)
			{
				orderInLayer = sp.sortingOrder;
			}
			else
			{
				Debug.LogError("Shoud not Hapend shoud have spriterender");
			}

			return orderInLayer;
		}

		public void UpdateSceneCount(int sceneCount)
		{
			sceneCounter.text = sceneCount.ToString();
		}

		/// <summary>
		/// Each service badge is shown only when its count is above zero. The text is updated
		/// either way, so it is current whenever the badge appears.
		/// </summary>
		public void UpdateUnitsInDistrict()
		{
			if (district == null)
			{
				Debug.LogError("district shoud not be null");
				return;
			}

			int UnitCountPolice = district.GetNumberOfUnits(ManagementObject.ObjectType.POLICE);
			unitsPoliceObj.SetActive(UnitCountPolice > 0);
			unitsPolice.text = UnitCountPolice.ToString();

			int UnitCountMedic = district.GetNumberOfUnits(ManagementObject.ObjectType.MEDICAL);
			unitsMedicObj.SetActive(UnitCountMedic > 0);
			UnitsMedic.text = UnitCountMedic.ToString();

			int UnitCountFire = district.GetNumberOfUnits(ManagementObject.ObjectType.FIRE);
			unitsFireObj.SetActive(UnitCountFire > 0);
			unitsFire.text = UnitCountFire.ToString();
		}

		/// <summary>
		/// Opens district info with the dispatcher list hidden. The add-dispatcher button opens the
		/// same panel with the list shown.
		/// </summary>
		public void LeftMouseButtonClick()
		{
			GameManager.instance.incidentInfo.ShowDistrictInfo(district);
			GameManager.instance.incidentInfo.HideDispatchers();
			MenuAudio.instance.ButtonClicked();
		}

		public void RightMouseButtonClick()
		{
		}

		public void MouseOver()
		{
			glow.enabled = true;
		}

		public void MouseOut()
		{
			glow.enabled = false;
		}

		public float GetOrder()
		{
			return 0;
		}
	}
}

/*
 * Debug checks for event subscribers that were left hooked. The helpers walk a delegate's
 * invocation list and skip targets that are among the expected objects (by reference) or whose
 * exact runtime type is among the expected types. Every other target is logged as an error, and a
 * destroyed MonoBehaviour is reported as a missing object. SceneChanged matches the
 * SceneManager.sceneLoaded handler signature. On loading MainMenuScene it calls the VerifyHandlers
 * or VerifyUnhooked method of a fixed list of classes. It does nothing for other named scenes,
 * warns for InitTest scenes and logs an error for any other scene.
 */
using System.Linq;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.scenarios.Events;

using UnityEngine;
using com.drarezo.operator112.UI.management;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.utils;
using com.drarezo.utilities.SceneLoader;
using UnityEngine.SceneManagement;
using com.drarezo.worldmaker.data;

namespace com.drarezo.operator112.debugging
{
	public class VerifyEventHandlers : MonoBehaviour
	{

		/// <summary>
		/// The overloads below fill in whichever of the expected objects or expected types is not
		/// given with null, which means no exclusions of that kind.
		/// </summary>
		public static void VerifyUnhookedWithExpectedObjects(System.Delegate evt, string eventName, params object[] expectedObjects)
		{
			VerifyUnhooked(evt, eventName, expectedObjects, null);
		}

		public static void VerifyUnhookedWithExcpectedTypes(System.Delegate evt, string eventName, params System.Type[] expectedTypes)
		{
			VerifyUnhooked(evt, eventName, null, expectedTypes);
		}

		public static void VerifyUnhooked(System.Delegate evt, string eventName)
		{
			VerifyUnhooked(evt, eventName, null, null);
		}

		/// <summary>
		/// A null event has no subscribers, so nothing is logged.
		/// </summary>
		public static void VerifyUnhooked(System.Delegate evt, string eventName, object[] expectedObjects, System.Type[] expectedTypes)
		{
			if (evt != null)
			{
				VerifyUnhooked(evt.GetInvocationList(), eventName, expectedObjects, expectedTypes);
			}
		}

		/// <summary>
		/// delegates must not be null; expectedObjects and expectedTypes may be.
		/// </summary>
		public static void VerifyUnhooked(System.Delegate[] delegates, string eventName, object[] expectedObjects, System.Type[] expectedTypes)
		{
			foreach (var d in delegates)
			{
				// Target is null for static methods, so those are never excluded by type.
				var o = d.Target;

				// With both operands typed as object, == is reference equality here.
				if ((expectedObjects != null) && (expectedObjects.Where(eo => eo == o).Count() > 0))
				{
					continue;
				}
				if (expectedTypes != null && o != null)
				{
					var objType = o.GetType();
					// Only exact types match; a subclass of an expected type is still reported.
					if (expectedTypes.Where(et => et == objType).Count() > 0)
					{
						continue;
					}
				}

				if (o is MonoBehaviour)
				{
					MonoBehaviour mb = (MonoBehaviour)o;
					// UnityEngine.Object overloads ==, so a destroyed component equals null even
					// though the reference o is not null.
					if (mb == null)
					{
						Debug.LogErrorFormat("Object of type {0} is hooked into {1} event (missing object)", o.GetType().Name, eventName);
					}

					else
					{
						// Passing the gameObject as context lets the console entry highlight the
						// object that is still subscribed.
						Debug.LogErrorFormat(mb.gameObject, "Object of type {0} is hooked into {1} event", o.GetType().Name, eventName);
					}
				}
				else
				{
					Debug.LogErrorFormat("Object of type {0} is hooked into {1} event", o == null ? "(null)" : o.GetType().Name, eventName);
				}
			}
		}

		/// <summary>
		/// The mode argument is ignored; only the scene name chooses the checks.
		/// </summary>
		public static void SceneChanged(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
		{
			if (scene.name == "MainMenuScene")
			{
				LevelDataHelper.VerifyHandlers();
				ProgressData.VerifyHandlers();
				ManagementController.VerifyHandlers();
				// Needs CameraManager.instance to exist when the main menu scene loads.
				CameraManager.instance.GameCamera.VerifyHandlers();
				CameraManager.instance.ViewportCamera.VerifyHandlers();
				CallWindow.VerifyHandlers();
				BigFireGrid.VerifyHandlers();
				District.VerifyHandlers();
				IncidentSpawner.VerifyHandlers();
				VehiclesSelector.VerifyHandlers();
				GearSelector.VerifyHandlers();
				MemberSelector.VerifyHandlers();
				ViewData.VerifyHandlers();
				UnitsReinforcementsPanel.VerifyHandlers();
				TimeController.VerifyHandlers();
				SceneLoader.VerifyHandlers();
				DisplaySettings.VerifyHandlers();
				CallReport.VerifyHandlers();
				BigFireEvent.VerifyUnhooked();
				CampaignBigFireEvent.VerifyUnhooked();
			}
			else if (scene.name == "GameplayTest")
			{
			}
			else if (scene.name == "TestingScene")
			{
			}
			else if (scene.name == "SplashScreen")
			{
			}
			else if (scene.name == "CutScenes")
			{
			}
			else if (scene.name == "DispatcherTest")
			{
			}
			else if (scene.name == "CreditsScene")
			{
			}
			else if (scene.name.Contains("InitTest"))
			{
				// Exact names are matched first, so this branch only catches other names that
				// contain InitTest, and those get a warning.
				Debug.LogWarningFormat("VerifyEventHandlers unsupported scene {0}", scene.name);
			}
			else
			{
				// Any scene name not listed above logs an error.
				Debug.LogErrorFormat("VerifyEventHandlers unsupported scene {0}", scene.name);
			}
		}
	}
}

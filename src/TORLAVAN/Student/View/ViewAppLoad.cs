/*
 * Runs the app's startup loading screen. On show it spawns a loading UI and starts a coroutine
 * that loads a fixed chain of proxies, each moving the progress bar to a set fraction.
 * RoutineLoadProxy runs each load and sets the shared abortLoading flag when a proxy fails, so
 * later proxy loads are skipped. The subscription and class activation steps can clear cached
 * proxies and restart the chain from the top. After a run without failure, a start location is
 * chosen from role, subscriber type and student state, and the loading UI is handed to ViewLoad.
 */
using System;
using System.Collections;
using System.Linq;

using Analytics;

using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;
using TORLAVAN.View;
using TORLAVAN.Student.Model;
using TORLAVAN.UMA;
using UnityEngine;

namespace TORLAVAN.Student.View
{
	public class ViewAppLoad : AbstractTORLAVANView
	{

		[Header("Components")]
		[SerializeField]
		private GameObject loadingUiPrefab;

		/// <summary>
		/// Created in OnShowStart and used by every proxy step for progress, then detached and
		/// passed on to ViewLoad in NextLocation.
		/// </summary>
		private LoadingUI loadingUI;
		/// <summary>
		/// Handle to the running RoutineLoad; cleared on hide, on restart and in FinishLoad.
		/// </summary>
		private Coroutine _routineLoad;
		/// <summary>
		/// Set when a proxy reports failure, checked by RoutineLoadProxy and the later steps, and
		/// reset to false by each run of RoutineLoad once UMA has loaded.
		/// </summary>
		private bool abortLoading = false;
		protected override void OnShowStart(object data)
		{
			base.OnShowStart(data);
			loadingUI = Instantiate(loadingUiPrefab, transform).GetComponent<LoadingUI>();
            _routineLoad = StartCoroutine(RoutineLoad());
		}

		protected override void OnHideStart()
		{
			base.OnHideStart();
			if (_routineLoad != null)
			{
				StopCoroutine(_routineLoad);
				_routineLoad = null;
			}
		}

		private void RestartMainLoadRoutine()
		{
			if (_routineLoad != null)
			{
				StopCoroutine(_routineLoad);
				_routineLoad = null;
			}
			_routineLoad = StartCoroutine(RoutineLoad());
		}


		/// <summary>
		/// Only when the PlayerPrefs key "new_subscription" is 1 (GetInt returns 0 for a missing
		/// key) is the user identified again. The wait ends only on a non-negative status; a
		/// negative status calls AbortLoading instead and the flag stays false.
		/// </summary>
		IEnumerator RoutineCheckNewActivatedCourse()
		{
			bool isUserIdentified = false;
			if (PlayerPrefs.GetInt("new_subscription") == 1)
			{
				UserProxy.instance.IdentifyUser(status => {
				if(status < 0)
				{
					AbortLoading();
					return;
				}
				
				isUserIdentified = true;
				Debug.Log("The new subscription activated.");
				});
				yield return new WaitUntil(() => isUserIdentified);
			}
			else
			{
				Debug.Log("No new subscription activated.");
			}
		}

		IEnumerator RoutineLoad()
		{
			Debug.Log("START PROXIES!");
			// The new-subscription check must finish before UMA and analytics start loading.
			yield return StartCoroutine(RoutineCheckNewActivatedCourse());
			UMAProxy.instance.Load();
			AnalyticsTrackerProxy.instance.Load();
            AnalyticsTrackerProxy.instance.RegisterScreenView("Loading User");

			while(!UMAProxy.instance.IsLoaded)
				yield return null;

			// Cleared here so a restarted run does not inherit a failure from the run it replaced.
			abortLoading = false;
			
			yield return StartCoroutine(RoutineLoadProxy(USBProxy.instance, "usb", 0.04f));
			yield return StartCoroutine(RoutineLoadProxy(UserProxy.instance, "user", 0.08f));

			// Users with neither role go through key activation before data and subscriptions
			// load.
			if(! UserProxy.instance.AuthedUser.HasRole("ACE Student") && !UserProxy.instance.AuthedUser.HasRole("ACE Teacher"))
				yield return ActivateSubscriptionRoutine(0.12f);

			yield return StartCoroutine(RoutineLoadProxy(DataProxy.instance, "data", 0.16f));

			yield return StartCoroutine(RoutineLoadProxy(SubscriptionProxy.instance, "subscriptions", 0.18f));
			if (! SubscriptionProxy.instance.HasSubscriptions)
				yield return ActivateSubscriptionRoutine(.19f);

			// When there is no current subscription, the platform flag defaults to true.
			WebServicesProxy.instance.ResetHeaders(SubscriptionProxy.instance.GetCurrentSubscription()?.IsSOLRARELPlatform ?? true);

			yield return StartCoroutine(RoutineLoadProxy(ClassProxy.instance, "classes", 0.2f));
			
			// Students must have a subscription and a class with classes of type true; each
			// missing one triggers its activation step before the student proxy loads.
			if(UserProxy.instance.IsStudent)
			{
				StudentProxy.instance.PreLoad();

				if(! SubscriptionProxy.instance.HasSubscriptions)
				{
					Debug.Log("Activate Subscription");
					yield return ActivateSubscriptionRoutine(0.21f);
				}

				if(! ClassProxy.instance.HasClasses(true))
				{
					Debug.Log("Activate Class");
					yield return ActivateClassRoutine(0.22f);
				}

				yield return StartCoroutine(RoutineLoadProxy(StudentProxy.instance, "student", 0.23f));
			}

			yield return StartCoroutine(RoutineLoadProxy(ManifestProxy.instance, "manifest", 0.26f));
			// Headers are reset again after the manifest, now only if no proxy has failed.
			if(!abortLoading) WebServicesProxy.instance.ResetHeaders(SubscriptionProxy.instance.GetCurrentSubscription()?.IsSOLRARELPlatform ?? true);
			yield return StartCoroutine(RoutineLoadProxy(LibraryLoadProxy.instance, "RCFlibrary", 0.3f));
			yield return StartCoroutine(RoutineLoadProxy(CourseProxy.instance, "course", 0.39f));

			if(!abortLoading) yield return StartCoroutine(BackendProxy.instance.SendCachedCallbacks());

			yield return StartCoroutine(RoutineLoadProxy(ItemProxy.instance, "items", 0.43f));

			yield return StartCoroutine(RoutineLoadProxy(RCFProxy.instance, "RCF", 0.61f));


			yield return StartCoroutine(RoutineLoadProxy(ContentDownloadProxy.instance, "assets", 0.71f));

			// Students who are not teachers acting as students wait here until their current
			// student subscription has been set active.
			if (UserProxy.instance.IsStudent && !UserProxy.instance.IsTeacherAsStudent)
			{
				var currentStudentSubscription = SubscriptionProxy.instance.GetCurrentStudentSubscription();
				var done = false;
				SubscriptionProxy.instance.SetActiveSubscription(currentStudentSubscription, (b) => done = true);
				while (!done)
				{
					yield return null;
				}
			}

			// Blocks until the new-content popup is closed.
			if(SubscriptionProxy.instance.HasUpdatedSubscriptions())
			{
				Debug.Log("Notify user of new content");

				// Show new content popup
				yield return ShowNewContentPopup();
			}

			if (!abortLoading)
			{
				FinishLoad();
			}
		}

		/// <summary>
		/// Loads the key activation proxy. If it finished with a true value, the key, subscription,
		/// class and data proxies are deleted so they load again, login is retried and awaited, and
		/// the main chain restarts. A false value returns to RoutineLoad, which continues.
		/// </summary>
		private IEnumerator ActivateSubscriptionRoutine(float loadingProgress)
		{
			yield return StartCoroutine(RoutineLoadProxy(KeyActivationProxy.instance, "keyActiviation", loadingProgress));
			if (!abortLoading && KeyActivationProxy.instance.finishedValue.Value)
			{
				KeyActivationProxy.instance.DeleteSelf();
				SubscriptionProxy.instance.DeleteSelf();
				ClassProxy.instance.DeleteSelf();
				DataProxy.instance.DeleteSelf();
				UserProxy.instance.gotUserDetails = false;
		    	UserProxy.instance.RetryLogin();
				while(! UserProxy.instance.gotUserDetails)
					yield return null;
				RestartMainLoadRoutine();
		    	yield return null;
		    	yield return null;
			}
		}

		/// <summary>
		/// Same pattern for classes: a Finished activation drops the activation and class proxies
		/// and restarts the main chain so classes reload.
		/// </summary>
		private IEnumerator ActivateClassRoutine(float loadingProgress)
		{
			yield return StartCoroutine(RoutineLoadProxy(ClassActivationProxy.instance, "classActivation", loadingProgress));
			if (!abortLoading && ClassActivationProxy.instance.CurrentStatusValue == ClassActivationProxy.Status.Finished)
			{
				ClassActivationProxy.instance.DeleteSelf();
				ClassProxy.instance.DeleteSelf();
				RestartMainLoadRoutine();
		    	yield return null;
		    	yield return null;
			}
		}

		/// <summary>
		/// Opens the popup overlay and polls each frame until it is no longer open.
		/// </summary>
		private IEnumerator ShowNewContentPopup()
		{
			UView.ViewController viewController = ViewControllerProxy.instance.GetViewController();
			viewController.OpenOverlay<NewContentAvailablePopupView>();
			
			while (viewController.IsOverlayOpen<NewContentAvailablePopupView>())
				yield return null;
		}

		/// <summary>
		/// Also subscribed to each proxy's CancelLoading while that proxy loads. It closes
		/// overlays, clears session data and returns to the start view, passing whether the user is
		/// a teacher.
		/// </summary>
		private void AbortLoading()
		{
			_controller.CloseAllOverlays();

			WebServicesProxy.instance.Webservices.RemoveSessionData();
			ChangeLocation<ViewAppStart>(new LoginScreenData(UserProxy.instance.IsTeacher, true, false));
		}

		/// <summary>
		/// Sets progress (for example 0.04 for "usb") and calls Load only if the proxy is not
		/// already done, so proxies kept from an earlier run are not loaded again. It waits one
		/// more frame, then unsubscribes. On failure it sets abortLoading and deletes the proxy so
		/// a later run reloads it. Once aborted, each call only yields one frame.
		/// </summary>
		IEnumerator RoutineLoadProxy(AbstractLoadableProxy proxy, string proxyName, float loadingProgress)
		{
			if(!abortLoading)
			{
				//프로그래스바 설정
				loadingUI.SetProgress(loadingProgress, false);
				proxy.CancelLoading += AbortLoading;
				if(! proxy.IsDone)
				{
					proxy.Load();
					while(! proxy.IsDone)
						yield return null;
				}
				yield return null;

				proxy.CancelLoading -= AbortLoading;
				if(! proxy.Success)
				{
					abortLoading = true;
					Debug.LogError("Failed this proxy: "+proxy.GetType());
					proxy.DeleteSelf();
				}
			}
			else
			{
				yield return null;
			}
		}

		/// <summary>
		/// Only called here with the default false, so content preloading starts before the
		/// location change.
		/// </summary>
		private void FinishLoad(bool studentMode = false)
		{
            AnalyticsTrackerProxy.instance.SendResolutionOnStart(Screen.width + "x" + Screen.height );
			if(!studentMode)
				ContentDownloadProxy.instance.StartPreloading();

			_routineLoad = null;
			GoToStartLocation();
		}

		private void GoToStartLocation()
		{
			// Checks run in order: a one-shot forced avatar creation, then the hardlock message,
			// then role.
			if(UserProxy.instance.ForceAvatarCreation)
			{
				UserProxy.instance.ForceAvatarCreation = false;
				NextLocation(typeof(ViewCharacterIntro), null);
			}
			else
			{
				if(CourseProxy.instance.CheckHardlockRemoved())
				{
					ChangeLocation<OverlayHardlockMessage>();
				}
				else
				{
					if(UserProxy.instance.IsTeacher)
					{
						Debug.Log("<color=lime>SubscriberType:</color>"+SubscriptionProxy.instance.subscriberType);
						// Any subscriber type not listed here throws.
						switch (SubscriptionProxy.instance.subscriberType)
						{
							case SubscriptionProxy.SubscriberType.Classic:
								NextLocation(typeof(TORLAVAN.Teacher.View.Dashboard.ViewClassSelect), null);
								break;
							case SubscriptionProxy.SubscriberType.HybridSingle:
								// Uses the first StudentsApp subscription and the first external
								// ID in its bundle as the current hybrid course, and the first
								// class of type class as the current class. Teacher course
								// selection runs from the activation callback.
								var list = SubscriptionProxy.instance.GetSubscriptions(new[]{SubscriptionVO.SubscriptionType.StudentsApp});
								var classCodeList = ClassProxy.instance.GetClassesForTypeClass();

								if(classCodeList != null)
									TORLAVAN.Model.ClassProxy.instance.SetCurrentClass(classCodeList.FirstOrDefault());

								SubscriptionProxy.instance.CurrentHybridCourseSubscription = new System.Collections.Generic.KeyValuePair<string, SubscriptionVO>(list?.FirstOrDefault()?.Bundle.FirstOrDefault()?.ExternalID, list?.FirstOrDefault());
								SubscriptionProxy.instance.SetActiveSubscription(list?.FirstOrDefault(), a => UserProxy.instance.CourseSelectionForTeacher(this));

								break;
							case SubscriptionProxy.SubscriberType.HybridMuliple:
							case SubscriptionProxy.SubscriberType.Both:
								NextLocation(typeof(ViewHybridCourseSelection), null);
								break;
							default:
								throw new Exception($"InValid subscriberType");
						}
					}
					else
					{
						//no avatar created, go see the gang
						if(StudentProxy.instance.CurrentStudent.guide == CharacterGuide.None || StudentProxy.instance.AvatarRecipe == null)
						{
							NextLocation(typeof(ViewCharacterIntro), null);
						}
						else if(! StudentProxy.instance.CurrentStudent.IsPosValid)
						{
							NextLocation(typeof(ViewUnits), null);
						}
						else
						{
							StudentModuleProxy.instance.LaunchIsland(CourseProxy.instance.GetUnitForID(StudentProxy.instance.CurrentStudent.unitID));
						}
					}
				}
			}
		}

		/// <summary>
		/// The character intro and units targets are wrapped in a ContentLoadVO for their scene, so
		/// ViewLoad loads that scene first. Only other targets set finishLast.
		/// </summary>
		private void NextLocation(Type targetLocation, object targetData)
		{
			bool finishLast = false;
			if(targetLocation == typeof(ViewCharacterIntro))
			{
				targetData = new ContentLoadVO(StudentModuleProxy.instance.sceneCharacterIntro, targetLocation, null);
				targetLocation = typeof(ViewLoad);
			}
			else if(targetLocation == typeof(ViewUnits))
			{
				targetData = new ContentLoadVO(StudentModuleProxy.instance.sceneUnits, targetLocation, targetData);
				targetLocation = typeof(ViewLoad);
			}
			else
			{
				finishLast = true;
			}
			
			// Detached from this view so the loading UI survives the location change and ViewLoad
			// can keep using it.
			loadingUI.transform.SetParent(null);
			ContentLoadVO loadVo = new ContentLoadVO(ApplicationController.instance.ApplicationManifest, targetLocation, targetData, LoadingMode.Standard, finishLast, loadingUI);
			ChangeLocation <ViewLoad>(loadVo);
		}

		/// <summary>
		/// Opens the not-mobile-compatible overlay and waits each frame until it closes.
		/// </summary>
		private IEnumerator ShowNotMobileCompatiblePopup()
		{
			var viewController = ViewControllerProxy.instance.GetViewController();
			Debug.Log("POP Up not compatible" + viewController);
			viewController.OpenOverlay<NotMobileCompatible>();
			
			while (viewController.IsOverlayOpen<NotMobileCompatible>())
				yield return null;
		}

	}
} 

/*
 * Loads the signed-in user's subscriptions from the backend, filters them against a subscription
 * mapping stored in PlayerPrefs, and keeps the result in an in-memory list that the lookup methods
 * search. Load starts LoadRoutine, which fetches the raw JSON and hands it to
 * HandleLoadedSubscription. That coroutine waits on a status flag set by the mapping callback,
 * then, for teachers who are not purely classic subscribers, loads bundle overlaps before calling
 * DispatchLoaded. While parsing, SetSubscriberType folds each subscription's type string into one
 * SubscriberType. The chosen student subscription is saved per user in PlayerPrefs, and
 * course-availability checks may replace it with a mobile-compatible one.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;
using TORLAVAN.Student.View;
using TORLAVAN.Teacher.View;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using UnityEngine;
using static BaseWebFrontEndServiceProxy;

namespace TORLAVAN.Model
{
	public class SubscriptionProxy : AbstractLoadableProxy
	{
		/// <summary>
		/// PlayerPrefs key prefix; the active user ID is appended so each user on the device keeps
		/// their own saved subscription external ID.
		/// </summary>
		public const string CURRENT_SUBSCRIPTION_KEY = "_sp_css_";
		/// <summary>
		/// PlayerPrefs key holding a serialized UserProxy.IdentifyUserResponse, which
		/// SubscriptionMapping reads to decide which loaded subscriptions to keep.
		/// </summary>
		public const string KEY_SUBSCRIPTION_MAPPING = "subscription_mapping";
		//new subscription key resp
		public const string KEY_NEW_SUBSCRIPTION = "new_subscription";
		/// <summary>
		/// First-in, first-out queue of subscriptions flagged as changed;
		/// AddToModifiedSubscriptions fills it and GetNextUpdatedSubscription takes them off one at
		/// a time.
		/// </summary>
		private readonly Queue<SubscriptionVO> ModifiedSubscriptions = new();

		/// <summary>
		/// Filtered subscription list, appended to by HandleLoadedSubscription or replaced
		/// wholesale by SetSubscriptions; every lookup method searches it.
		/// </summary>
		private List<SubscriptionVO> subscriptions = new();
		/// <summary>
		/// Overlaps keyed by classic bundle, each holding the hybrid bundles related to it; only
		/// LoadOverlappingCourses fills it.
		/// </summary>
		private RelatedBundlesCollection overlappingBundles = new();

		/// <summary>
		/// The current subscription for a given user.
		/// </summary>
		public SubscriptionVO CurrentSubscription { get; private set; }

		public bool HasActivatedSubscription { get; set; }

		#region Singleton Instance

		public static SubscriptionProxy instance
		{
			get
			{
				return GetOrCreateProxy<SubscriptionProxy>();
			}
		}

		#endregion

		public bool HasSubscriptions
		{
			get
			{
				return subscriptions.Count > 0;
			}
		}

		/// <summary>
		/// Aggregate of the loaded type strings, derived by SetSubscriberType; it stays None until
		/// subscriptions are set or loaded.
		/// </summary>
		public SubscriberType subscriberType { get; private set; }

		public KeyValuePair<string, SubscriptionVO> CurrentHybridCourseSubscription { get; set; }

		/// <summary>
		/// True for teachers whose subscriberType is anything other than Classic, including None,
		/// so overlapping courses are loaded for hybrid-only or mixed teachers.
		/// </summary>
		private bool NeedRelatedBundles
		{
			get
			{
				return UserProxy.instance.IsTeacher && subscriberType is not SubscriberType.Classic;
			}
		}

		#region Extended Proxy Lifecycle

		/// <summary>
		/// Starts the asynchronous load after base Load; completion is signalled later through
		/// DispatchLoaded or DispatchFailedToLoad, not on return.
		/// </summary>
		public override void Load()
		{
			base.Load();

			StartCoroutine(LoadRoutine());
		}

		#endregion


		/// <summary>
		/// Replaces the list rather than merging it, and feeds every item's type string through
		/// SetSubscriberType. Because subscriberType is not reset first, earlier values still
		/// count. An empty list leaves None, which is then defaulted to Classic.
		/// </summary>
		public void SetSubscriptions(List<SubscriptionVO> subscriptions)
		{
			this.subscriptions = subscriptions;
			this.subscriptions.ForEach(delegate (SubscriptionVO item)
			{
				SetSubscriberType(item.TypeString);
			});

			if (subscriberType == SubscriberType.None)
				subscriberType = SubscriberType.Classic;
		}

		/// <summary>
		/// Returns the saved subscription for the current student, if one exists.
		/// Otherwise, returns the first subscription we find whose type is StudentApp
		/// </summary>
		/// <returns></returns>
		public SubscriptionVO GetCurrentStudentSubscription()
		{
			// The saved value is an external ID; if it no longer matches any loaded subscription,
			// the method falls through to the class lookup instead of returning null.
			string currentSubscription = PlayerPrefs.GetString(CURRENT_SUBSCRIPTION_KEY + UserProxy.instance.activeUserID, "");
			if (!string.IsNullOrEmpty(currentSubscription))
			{
				SubscriptionVO subscription = GetSubscriptionForExternalId(currentSubscription);
				if (subscription != null)
				{
					return subscription;
				}
			}

			return GetSubscriptionFromClass(SubscriptionVO.SubscriptionType.StudentsApp);
		}

		/// <summary>
		/// Sets the subscription to use for the active user.
		/// </summary>
		/// <param name="subscription"></param>
		public void SetCurrentStudentSubscription(SubscriptionVO subscription)
		{
			// Stores only the external ID, so the choice survives restarts but resolves only once
			// the same subscription is loaded again.
			PlayerPrefs.SetString(CURRENT_SUBSCRIPTION_KEY + UserProxy.instance.activeUserID, subscription.ExternalId);
		}

		/// <summary>
		/// Tries to find a given enum requirement in the current class
		/// </summary>
		/// <param name="subscriptionType"></param>
		/// <returns></returns>
		public SubscriptionVO GetSubscriptionFromClass(SubscriptionVO.SubscriptionType subscriptionType)
		{
			// Teachers, and teachers viewing as students, read from the current class when one is
			// selected. Real students, or anyone without a current class, get the first matching
			// entry from the loaded list, or null.
			if ((!UserProxy.instance.IsStudent || UserProxy.instance.IsTeacherAsStudent) && ClassProxy.instance.CurrentClass != null)
			{
				return ClassProxy.instance.CurrentClass.GetSubscriptionByType(subscriptionType);
			}
			else
			{
				foreach (SubscriptionVO sub in subscriptions)
				{
					if (sub.Type == subscriptionType)
					{
						return sub;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Tries to find the specified subscription types in the current list of subscriptions
		/// </summary>
		/// <param name="subscriptionType"></param>
		/// <returns></returns>
		public List<SubscriptionVO> GetSubscriptions(params SubscriptionVO.SubscriptionType[] subscriptionType)
		{
			// Keeps the list order; an empty params array yields an empty list.
			List<SubscriptionVO> filterSubscriptions = new();

			foreach (SubscriptionVO sub in subscriptions)
			{
				if (subscriptionType.Contains(sub.Type))
				{
					filterSubscriptions.Add(sub);
				}
			}

			return filterSubscriptions;
		}

		/// <summary>
		/// Gets the list of subscriptions that are a part of the speicified type for the current class
		/// </summary>
		/// <param name="subscriptionType"></param>
		/// <returns></returns>
		public List<SubscriptionVO> GetCurrentClassSubscriptions(SubscriptionVO.SubscriptionType subscriptionType = SubscriptionVO.SubscriptionType.None)
		{
			List<SubscriptionVO> subs = new();

			SubscriptionVO currVO = GetCurrentStudentSubscription();
			foreach (SubscriptionVO item in subscriptions)
			{
				// Only subscriptions of the requested type (None by default) that have at least
				// one bundle are checked. An item is kept as soon as any of its bundle IDs also
				// appears among the current student subscription's bundles, and the break keeps it
				// from being added twice.
				if (item.Type == subscriptionType && item.Bundle != null && item.Bundle.Count > 0)
				{
					for (int j = 0; j < item.Bundle.Count; j++)
					{
						if (currVO.Bundle.Exists(x => x.ID == item.Bundle[j].ID))
						{
							subs.Add(item);
							break;
						}
					}
				}
			}

			return subs;
		}

		public List<SubscriptionVO> GetCurrentClassSubscriptions()
		{
			List<SubscriptionVO> subs = new();

			// Uses the first bundle's display name of the current subscription as a substring
			// filter; for example, a current name "Level 2" keeps items whose first bundle is
			// named "Level 2 Extra".
			string currentResourceType = GetCurrentStudentSubscription()?.Bundle?.FirstOrDefault()?.DisplayName;

			foreach (SubscriptionVO item in subscriptions)
			{
				if (item.Bundle != null && item.Bundle.Count > 0)
				{
					if (item.Bundle.FirstOrDefault().DisplayName.Contains(currentResourceType))
					{
						subs.Add(item);
					}
				}
			}
			return subs;
		}

		/// <summary>
		/// Returns the live list, so callers that modify it change the proxy's state.
		/// </summary>
		public List<SubscriptionVO> GetSubscriptions()
		{
			return subscriptions;
		}

		/// <summary>
		/// Tries to find a subscription that matches the specified external ID
		/// </summary>
		/// <returns></returns>
		public SubscriptionVO GetSubscriptionForExternalId(string externalId)
		{
			// Linear search that returns the first exact, case-sensitive match, or null.
			foreach (SubscriptionVO sub in subscriptions)
			{
				if (sub.ExternalId == externalId)
				{
					return sub;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the subscriptions which will be found for a given product bundles ID
		/// </summary>
		/// <param name="productBundleId"></param>
		/// <returns></returns>
		public List<SubscriptionVO> GetSubscriptionsForBundleID(string productBundleId)
		{
			List<SubscriptionVO> subscriptions = new();

			// Each subscription is added once per bundle with the given ID, so a subscription with
			// two such bundles appears twice.
			foreach (SubscriptionVO sub in this.subscriptions)
			{
				foreach (SubscriptionVO.BundleData i in sub.Bundle)
				{
					if (i.ID == productBundleId)
					{
						subscriptions.Add(sub);
					}
				}
			}

			return subscriptions;
		}

		#region Private Methods

		private IEnumerator LoadRoutine()
		{
			// Captured by the callback below and read after the wait completes.
			JObject userSubscriptions = null;

			// The request is tracked so this coroutine resumes only after tracker.Finish runs; a
			// null response is recorded as GatewayTimeout so a missing reply still ends the wait.
			yield return WaitForServerCallback(delegate (RequestTracker tracker)
			{
				SolrarelProxy.instance.GetSubscriptions(delegate (BackendProxy.FrontEndAction frontEndAction, BackendResponse response, JObject data)
				{
					userSubscriptions = data;
					if (response == null)
					{
						tracker.Finish(HttpStatusCode.GatewayTimeout);
					}
					else
					{
						tracker.Finish(response.RawStatusCode);
					}

					// A Cancel action also reports failure, independent of the status code just
					// recorded.
					if (frontEndAction == BackendProxy.FrontEndAction.Cancel)
					{
						DispatchFailedToLoad("Failed to get the subscription for the current user", false);
					}
				}, true, true);
			});

			// Stops here when the tracked request has left the proxy done but unsuccessful, so
			// HandleLoadedSubscription is not run.
			if (IsDone && !Success)
			{
				yield break;
			}

			yield return StartCoroutine(HandleLoadedSubscription(userSubscriptions));
		}

		/// <summary>
		/// Parses the generatedRoot entries and uses status as a handshake with the mapping
		/// callback: -1 while pending, 0 for failure, 1 for success. An empty generatedRoot goes
		/// straight to 1 and the load finishes with nothing added.
		/// </summary>
		private IEnumerator HandleLoadedSubscription(JToken userSubscriptions)
		{
			List<JToken> subscriptionsToLoad;
			if (userSubscriptions != null)
			{
				int status = -1;
				// Collecting all the subscription data.
				subscriptionsToLoad = userSubscriptions.SelectTokens("$.generatedRoot[*]").ToList();
				if ((subscriptionsToLoad?.Count ?? 0) <= 0)
				{
					status = 1;
				}
				else
				{
					List<SubscriptionVO> subscriptionVOs = new();
					HashSet<string> primaryUniqueIds = new();

					SubscriptionMapping((List<UserProxy.SubscriptionsMapping> subscriptionsMappingList) =>
					{
						// Without a stored mapping, no subscription is kept and the bundle IDs of
						// StudentsApp or None entries are only counted. Finding any sets status 0,
						// which is reported as a failure below, while finding none sets 1.
						if (subscriptionsMappingList is null)
						{
							for (int index = 0; index < subscriptionsToLoad.Count; index++)
							{
								SubscriptionVO subscriptionVo = new(subscriptionsToLoad[index]);
								if (subscriptionVo.Type == SubscriptionVO.SubscriptionType.StudentsApp || subscriptionVo.Type == SubscriptionVO.SubscriptionType.None)
								{
									subscriptionVo.Bundle.ForEach((SubscriptionVO.BundleData bundleData) => primaryUniqueIds.Add(bundleData.ID));
								}
							}

							status = primaryUniqueIds.Count > 0 ? 0 : 1;

							Debug.Log("primaryUniqueIds.count " + primaryUniqueIds.Count + " status : " + status);
						}
						else
						{
							// With a mapping, each raw entry is parsed and, if any of its bundle
							// IDs appears in the mapping, added to the candidate list; only
							// StudentsApp or None candidates contribute their bundle IDs to
							// primaryUniqueIds.
							for (int index = 0; index < subscriptionsToLoad.Count; index++)
							{
								SubscriptionVO subscriptionVo = new(subscriptionsToLoad[index]);

								for (int index1 = 0; index1 < subscriptionVo.Bundle.Count; index1++)
								{
									// A subscription is kept when any of its bundles is in the
									// mapping. IsSOLRARELPlatform comes from the first bundle that
									// matches.
									UserProxy.SubscriptionsMapping requiredBundleId = subscriptionsMappingList.Find((x) => x.productBundleId == subscriptionVo.Bundle[index1].ID);

									if (requiredBundleId != null)
									{
										Debug.LogWarning("RequiredBundleId : " + subscriptionVo.Bundle[index1].ID + "  Name: " + subscriptionVo.Bundle[index1].DisplayName);

										subscriptionVo.IsSOLRARELPlatform = requiredBundleId.isSolrarelPlatform;
										subscriptionVOs.Add(subscriptionVo);

										if (subscriptionVo.Type != SubscriptionVO.SubscriptionType.StudentsApp && subscriptionVo.Type != SubscriptionVO.SubscriptionType.None)
										{
											break;
										}

										subscriptionVo.Bundle.ForEach((SubscriptionVO.BundleData bundleData) => primaryUniqueIds.Add(bundleData.ID));
										break;
									}
								}

								// The type string is folded into subscriberType for every raw
								// entry, including entries the mapping rejected.
								string subscriptionType = subscriptionsToLoad[index].SelectToken("$.typeData.type").ToString();
								SetSubscriberType(subscriptionType);
							}

							// With no primary bundle nothing is kept, yet status 1 still lets the
							// load finish as successful.
							if (primaryUniqueIds.Count <= 0)
							{
								status = 1;
								return;
							}

							if (subscriberType == SubscriberType.None)
								subscriberType = SubscriberType.Classic;

							// Second pass: a non-None candidate is appended when any of its
							// bundles shares an ID with a primary bundle. For example, a
							// StudentsApp candidate with bundle A and another-type candidate with
							// bundle A are both kept, a candidate whose only bundle B belongs to
							// no StudentsApp or None candidate is dropped, and None candidates are
							// never kept.
							foreach (SubscriptionVO subVO in subscriptionVOs)
							{
								if (subVO.Type != SubscriptionVO.SubscriptionType.None)
								{
									for (int y = 0; y < subVO.Bundle.Count; y++)
									{
										if (primaryUniqueIds.Contains(subVO.Bundle[y].ID))
										{
											subscriptions.Add(subVO);
											Debug.Log("ID : " + subVO.Bundle[y].ID + " Name : " + subVO.Bundle[y].DisplayName + " , Resource Type : " + subVO.TypeString);
											break;
										}
									}
								}
							}

							status = 1;
						}
					});
				}

				// Polls each frame until the mapping callback has set status.
				yield return new WaitUntil(() => status > -1);

				Debug.Log("Navio subscription Count : " + subscriptions.Count());

				if (status == 0)
				{
					DispatchFailedToLoad("Failed to get the subscription for the current user", false);
				}
				else if (status == 1)
				{
					// Overlaps are loaded before DispatchLoaded so they are in place once loading
					// is reported.
					if (NeedRelatedBundles)
					{
						yield return StartCoroutine(LoadOverlappingCourses());
					}

					DispatchLoaded();
					yield return 0;
				}
			}
			else
			{
				// A null JSON payload is reported as a failure.
				DispatchFailedToLoad("Failed to get the subscription for the current user", false);
			}
		}

		/// <summary>
		/// Reads the stored identify response. When it requests a forced migration, the migration
		/// flow is started and the callback is not invoked, so the caller's status remains -1. With
		/// no stored key the callback receives null, which selects the no-mapping branch.
		/// </summary>
		private void SubscriptionMapping(Action<List<UserProxy.SubscriptionsMapping>> callback)
		{
			if (PlayerPrefs.HasKey(KEY_SUBSCRIPTION_MAPPING))
			{
				UserProxy.IdentifyUserResponse userExternalIdDetail = JsonConvert.DeserializeObject<UserProxy.IdentifyUserResponse>(PlayerPrefs.GetString(KEY_SUBSCRIPTION_MAPPING));

				if (userExternalIdDetail.isForceMigrate)
				{
					UserProxy.instance.CheckAndInitiateForceMigrate();
					return;
				}

				callback?.Invoke(userExternalIdDetail.subscriptionMapping);
			}
			else
			{
				callback?.Invoke(null);
			}
		}

		/// <summary>
		/// Returns null for both an absent and an empty list, so callers need only a null check.
		/// </summary>
		private List<UserProxy.SubscriptionsMapping> GetSubscriptionMappingsData(string subscriptionsMappingResponse)
		{
			List<UserProxy.SubscriptionsMapping> subscriptionsMappingList =
                JsonConvert.DeserializeObject<List<UserProxy.SubscriptionsMapping>>(subscriptionsMappingResponse);

			if (subscriptionsMappingList is null || subscriptionsMappingList?.Count <= 0)
			{
				return null;
			}

			return subscriptionsMappingList;
		}

		#endregion

		/// <summary>
		/// Prefers the subscription set by SetActiveSubscription and falls back to the saved or
		/// class-derived student subscription; it logs an error and returns null when neither
		/// exists.
		/// </summary>
		public SubscriptionVO GetCurrentSubscription()
		{
			SubscriptionVO subscription = CurrentSubscription;
			if (subscription == null)
			{
				subscription = instance.GetCurrentStudentSubscription();
			}

			if (subscription == null)
			{
				Debug.LogError("No subscription for user, skipping load items");
				return null;
			}

			return subscription;
		}

		/// <summary>
		/// Builds one log entry with Unity rich-text colour tags, listing each subscription's type,
		/// external ID, name and bundle names.
		/// </summary>
		public void PrintSubscriptions()
		{
			string subString = "<color=red>All Subscriptions:</color>\n";

			foreach (var sup in subscriptions)
			{
				subString += "\n<color=white>--------------------------------------------------------------------------------------------------------------------------------------------</color>\n";
				subString += "<color=lime>Type: </color>" + sup.Type.ToString() + " || " + "<color=lime>ExternalId:</color>" + sup.ExternalId + " || " + "<color=lime>Name: </color>" + sup.FancyUIName;
				foreach (SubscriptionVO.BundleData bun in sup.Bundle)
				{
					subString += "\n<color=yellow>Bundle: </color>" + bun.DisplayName;
				}
			}

			Debug.Log(subString);
		}

		private IEnumerator LoadOverlappingCourses()
		{
			// Captured by the callback; if the request returned no data it stays null and no
			// overlaps are added.
			JObject relatedBundleJson = null;

			yield return WaitForServerCallback(delegate (RequestTracker tracker)
			{
				SolrarelProxy.instance.GetOverlappingCourses(delegate (BackendProxy.FrontEndAction frontEndAction, BackendResponse response, JObject data)
				{
					relatedBundleJson = data;
					if (response == null)
					{
						tracker.Finish(HttpStatusCode.GatewayTimeout);
					}
					else
					{
						tracker.Finish(response.RawStatusCode);
					}

					if (frontEndAction == BackendProxy.FrontEndAction.Cancel)
					{
						DispatchFailedToLoad("Failed to get the overlapping courses for the current user", false);
					}
				});
			});

			if (IsDone && !Success)
			{
				yield break;
			}

			if (relatedBundleJson != null)
			{
				// Each entry pairs a "bundle" with its "related-bundle".
				List<JToken> bundles = relatedBundleJson.SelectTokens("$.generatedRoot[*]").ToList();
				foreach (JToken subscription in bundles)
				{
					AddOverappingBundles(subscription["bundle"].ToString(),
										 subscription["related-bundle"].ToString());
				}
			}
		}

		/// <summary>
		/// The arguments are swapped on storage: the related classic bundle becomes the key and the
		/// hybrid bundle the value, matching the lookup in HasOverlappingHybridBundles.
		/// </summary>
		private void AddOverappingBundles(string hybridBundle, string relatedClassicBundle)
		{
			Debug.Log($"<color=yellow>Overlapping Bundles:</color> {hybridBundle} : {relatedClassicBundle}");
			overlappingBundles.Add(relatedClassicBundle, hybridBundle);
		}

		/// <summary>
		/// True only when the classic bundle has recorded overlaps and at least one of them equals
		/// the ExternalID of a bundle in a hybrid StudentsApp subscription.
		/// </summary>
		public bool HasOverlappingHybridBundles(string classicBundle)
		{
			return overlappingBundles.HasRelatedBundles(classicBundle);
		}

		/// <summary>
		/// Folds type strings into one value, checking the hybrid marker first. Starting from None,
		/// a hybrid string gives HybridSingle, a second gives HybridMuliple, and a classic string
		/// then gives Both; a classic string first gives Classic, and a hybrid one after it gives
		/// Both. Both never changes, and strings with neither marker leave the value as it is.
		/// </summary>
		private void SetSubscriberType(string typeString)
		{
			if (subscriberType != SubscriberType.Both)
			{
				if (typeString.Contains("NAVIOHYBRIDNONPRINTDELIVERED"))
				{
					if (subscriberType == SubscriberType.Classic)
					{
						subscriberType = SubscriberType.Both;
						return;
					}

					if (subscriberType == SubscriberType.HybridSingle || subscriberType == SubscriberType.HybridMuliple)
					{
						subscriberType = SubscriberType.HybridMuliple;
					}
					else
					{
						subscriberType = SubscriberType.HybridSingle;
					}
				}
				else if (typeString.Contains("MACDIGITALPRACTICE"))
				{
					if (subscriberType == SubscriberType.HybridSingle || subscriberType == SubscriberType.HybridMuliple)
					{
						subscriberType = SubscriberType.Both;
					}
					else
					{
						subscriberType = SubscriberType.Classic;
					}
				}
			}
		}


		/// <summary>
		/// A reference comparison decides whether work is needed. An unchanged subscription calls
		/// done(true) at once, while a change hands done to ManifestProxy.SwapManifest and, for
		/// real students (not teachers viewing as students), reloads progress with an empty
		/// callback. A null subscription also counts as a change when one was set.
		/// </summary>
		public void SetActiveSubscription(SubscriptionVO subscription, Action<bool> done)
		{
			Debug.Log($"Swap to subscription: {(subscription == null ? "<null>" : subscription.ExternalId)}");

			bool dirty = CurrentSubscription != subscription;

			CurrentSubscription = subscription;

			if (dirty)
			{
				//we need to swap to a new subscription`
				Debug.Log("Swap!");
				ManifestProxy.instance.SwapManifest(subscription, done);

				if (UserProxy.instance.IsStudent && !UserProxy.instance.IsTeacherAsStudent)
					StudentProgressProxy.instance.LoadProgress(x=>{ });
			}
			else
			{
				Debug.Log("Subscription not changed");
				done(true);
			}
		}

		public void OnActivatedSubscription()
		{
			HasActivatedSubscription = true;
		}

		public void AddToModifiedSubscriptions(SubscriptionVO subscription)
		{
			ModifiedSubscriptions.Enqueue(subscription);
		}

		public bool HasUpdatedSubscriptions()
		{
			return ModifiedSubscriptions.Count > 0;
		}

		/// <summary>
		/// Returns subscriptions in the order they were queued, or null once the queue is empty.
		/// </summary>
		public SubscriptionVO GetNextUpdatedSubscription()
		{
			if (HasUpdatedSubscriptions())
			{
				return ModifiedSubscriptions.Dequeue();
			}
			return null;
		}

		/// <summary>
		/// Anyone who is neither a student nor a student-book user takes the teacher rules.
		/// </summary>
		public bool IscourseAvailable() 
		{
			if (!UserProxy.instance.IsStudent && !UserProxy.instance.IsStudentBook)
			{
				return IsCourseAvailableForTeacher();
			}
			else
			{
				return IsCourseAvailableForStudent();			
			}
		}
		 
		/// <summary>
		/// Returns true when there is no current subscription or its MobileAccess is "available" in
		/// any letter case. Otherwise, the first available StudentsApp subscription becomes the
		/// saved current one and the result is true. If there is none, the MobileAccess text stays
		/// in NotMobileCompatible and the result is false.
		/// </summary>
		private bool IsCourseAvailableForStudent()
		{
			var iscourseAccess = true;
			var currentCourse = GetCurrentStudentSubscription();
			if (currentCourse != null && currentCourse.MobileAccess.ToLower() != "available")
			{
				iscourseAccess = false;
				NotMobileCompatible.notCompatibleMessage = currentCourse.MobileAccess;
				Debug.Log("Not compatible :  " + currentCourse.Bundle[0].DisplayName);
			}
			var classCourses = GetSubscriptions(SubscriptionVO.SubscriptionType.StudentsApp);
			if (!iscourseAccess && classCourses?.Count > 0)
			{
				var currentClassCourse = classCourses.Find(a => a.MobileAccess.ToLower() == "available");
				if(currentClassCourse != null)
				{
					iscourseAccess = true;
					Debug.Log("Course Changed With Mobile Compatible : " + currentClassCourse.Bundle[0].DisplayName);
					SetCurrentStudentSubscription(currentClassCourse);

				}
			}
			return iscourseAccess; 
		}

		/// <summary>
		/// Same check as the student path, but the replacement must be a hybrid StudentsApp
		/// subscription with mobile access; if none exists, the saved subscription is left as it is
		/// and false is returned.
		/// </summary>
		private bool IsCourseAvailableForTeacher()
		{
			var iscourseAccess = true;
			var currentCourse = GetCurrentStudentSubscription();

			if (currentCourse != null && currentCourse.MobileAccess.ToLower() != "available")
			{
				iscourseAccess = false;
				NotMobileCompatible.notCompatibleMessage = currentCourse.MobileAccess;
				Debug.Log("Not compatible :  " + currentCourse.Bundle[0].DisplayName);
			}
			var classCourses = GetSubscriptions(SubscriptionVO.SubscriptionType.StudentsApp);
			if (!iscourseAccess && classCourses?.Count > 0)
			{
				var currentClassCourse = classCourses.Find(a => (a.IsHybrid && a.MobileAccess.ToLower() == "available")); 
				if (currentClassCourse == null)
				{
					currentClassCourse = classCourses.Find(a => !a.IsHybrid); 
					iscourseAccess = false;
					return iscourseAccess;
				}
				else if (currentClassCourse != null)
				{
					iscourseAccess = true;
					Debug.Log("Course Changed With Mobile Compatible : " + currentClassCourse.Bundle[0].DisplayName);
					SetCurrentStudentSubscription(currentClassCourse);

				}
			}
			return iscourseAccess;
		}

		/// <summary>
		/// Aggregate of the subscription kinds a user holds; None means not yet determined.
		/// </summary>
		public enum SubscriberType
		{
			None,
			Classic,
			HybridSingle,
			HybridMuliple,
			Both,
		}

		/// <summary>
		/// Maps each classic bundle to the set of hybrid bundles that overlap it; Add merges values
		/// into an existing entry, so each classic bundle has a single entry.
		/// </summary>
		public class RelatedBundlesCollection
		{
			private List<RelatedBundles> relatedBundlesList;

			public RelatedBundlesCollection()
			{
				relatedBundlesList = new List<RelatedBundles>();
			}

			public void Add(string classicBundle, string relatedBundle)
			{
				foreach (RelatedBundles bundles in relatedBundlesList)
				{
					if (string.Equals(bundles.Bundle, classicBundle))
					{
						bundles.Add(relatedBundle);
						return;
					}
				}

				RelatedBundles relatedBundles = new RelatedBundles(classicBundle, relatedBundle);
				relatedBundlesList.Add(relatedBundles);
			}

			public bool HasRelatedBundles(string bundle)
			{
				RelatedBundles relatedBundles = relatedBundlesList.Find(rb => string.Equals(rb.Bundle, bundle));
				var subscriptions = SubscriptionProxy.instance.GetSubscriptions(SubscriptionVO.SubscriptionType.StudentsApp);
				if (relatedBundles == null || subscriptions == null)
					return false;

				if (subscriptions != null)
				{
					foreach (var subscription in subscriptions)
					{
						if (subscription.IsHybrid)
						{
							foreach (SubscriptionVO.BundleData bundleData in subscription.Bundle)
							{
								foreach (string value in relatedBundles.Values)
								{
									if (string.Equals(value, bundleData.ExternalID))
									{
										return true;
									}
								}
							}
						}
					}
				}

				return false;
			}

			/// <summary>
			/// One classic bundle with its related hybrid bundles; the HashSet drops duplicate
			/// values.
			/// </summary>
			public class RelatedBundles
			{
				public string				Bundle { get; private set; }
				public HashSet<string>		Values { get; private set; }

				public RelatedBundles()
				{
					Values = new HashSet<string>();
				}

				public RelatedBundles(string classicBundle, string relatedHybridBundle) : this()
				{
					Bundle = classicBundle;
					Values.Add(relatedHybridBundle);
				}

				public void Add(string relatedBundle)
				{
					Values.Add(relatedBundle);
				}
			}
		}
	}
}

/*
 * Loads the current user's classes, with their details and student lists, and answers queries
 * about them. Load clears state and starts RoutineLoad, which fetches the class list.
 * HandleGetClasses keeps entries of type "class", or makes a dummy class for a student who has
 * none, and registers them through SetClassesToLoad. LoadClass then requests each class's
 * information and members, and HandleClassLoaded merges them into the ClassVO and counts
 * completions. RoutineLoad waits until every class has reported or loading has failed, then
 * dispatches the result. JoinClass follows one of two backend flows depending on
 * EndpointProxy.IsSolrarelPlatformUser.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Data.Users;
using UnityEngine;

namespace TORLAVAN.Model
{
	public class ClassProxy : AbstractLoadableProxy
	{
		public const string DUMMY_CLASS_ID = "dummy";
		/// <summary>
		/// _classes holds the ClassVOs in order, and _classLookup maps ClassId to the same objects.
		/// </summary>
		private List<ClassVO> _classes;
		private Dictionary<string, ClassVO> _classLookup;
		/// <summary>
		/// Incremented by each HandleClassLoaded call; RoutineLoad compares it with
		/// _classesToLoad.Count.
		/// </summary>
		private int _loadedClassTotal;

		private List<string> _classesToLoad;
		public static ClassProxy instance { get { return AbstractProxy.GetOrCreateProxy<ClassProxy>(); } }
		public ClassVO CurrentClass { get; private set; }
		public StudentVO[] Classmates { get; private set; }

		/// <summary>
		/// The collections are created once here; Load and SetClassesToLoad clear them rather than
		/// replacing them.
		/// </summary>
		protected void Awake()
		{
			_classLookup = new Dictionary<string, ClassVO>();
			_classes = new List<ClassVO>();
			_classesToLoad = new List<string>();
		}

		public override void Load()
		{
			base.Load();
			_classes.Clear();
			// _classesToLoad is not cleared here; HandleGetClasses replaces it when the server
			// list arrives.
			_loadedClassTotal = 0;
			_classLookup.Clear();
			StartCoroutine(RoutineLoad());
		}
		/// <summary>
		/// Sets the classes to be loaded by this proxy. This can be called either before or after the Load() method.
		/// You should call this method when the sign-in proxy has Success.
		/// </summary>
		/// <param name="classes">Classes.</param>
		public void SetClassesToLoad(IList<ClassVO> classes)
		{
            _classes.Clear();
			_classLookup.Clear();
			_classesToLoad.Clear();

			foreach (ClassVO vo in classes)
			{
				_classesToLoad.Add(vo.ClassId);
				// Dictionary.Add throws if two classes share a ClassId.
				_classLookup.Add(vo.ClassId, vo);
				_classes.Add(vo);
			}
		}

		public void ReloadClass(string classID, System.Action<ClassVO> callback)
		{
			// Only one reload callback is held. It fires on the next HandleClassLoaded call
			// whatever class that call is for, and a second ReloadClass before then replaces it.
			classReloadedEvent = callback;
			LoadClass(classID);
		}

		private System.Action<ClassVO> classReloadedEvent;

		public delegate void ClassJoinedCallbackHandler(bool success, string errorCode, ClassVO classVO);
		public void JoinClass(string joiningCode, ClassJoinedCallbackHandler callback)
		{
			if(EndpointProxy.IsSolrarelPlatformUser)
			{
				AceProxy.instance.ValidateJoiningCode(joiningCode, (desiredAction, response, data) =>
					{
						if(desiredAction == BackendProxy.FrontEndAction.Cancel)
						{
							callback(false, response.exceptionCode, null);
							return;
						}
						Debug.Log("Validate Data:: " + data?.ToString());
						// This tests the raw response string, while the lines below read the
						// parsed data object.
						if(string.IsNullOrEmpty(response.data))
						{
							callback(false, "", null);
							return;
						}
						// A domain code from the validation result is required; without one the
						// join is reported failed using the response description.
						string domainCode = data.SelectToken("$.domain.code")?.ToString();
						if(string.IsNullOrEmpty(domainCode))
						{
							var errorDescription = data.SelectToken("$.responseDescription")?.ToString();
							Debug.Log("Validate failed:: " + errorDescription);
							callback(false, errorDescription, null);
							return;
						}
						AceProxy.instance.JoinClassOrInstitute(joiningCode, domainCode, (desiredAction2, response2, data2) =>
							{
								if(desiredAction2 == BackendProxy.FrontEndAction.Cancel)
								{
									callback(false, response2.exceptionCode, null);
									return;
								}
								Debug.Log("JoinClassOrInstitute Data:: " + data2.ToString());
								var error = data2.SelectToken("$.responseDescription")?.ToString();
								// A description counts as failure only if it contains "error",
								// ignoring case; any other description lets the join proceed.
								if(string.IsNullOrEmpty(error) == false && error.ToLower().Contains("error"))
								{
									Debug.Log("JoinClassOrInstitute failed:: " + error);
									callback(false, error, null);
									return;
								}
								// Tokens are refreshed after a join and before success is
								// reported; a refresh that does not continue reports an
								// authorization failure.
								WebServicesProxy.instance.Webservices.RefreshTokens((frontEndAction, tokenRefreshResponse, refreshTokenData) =>
									{
										if(frontEndAction == BackendProxy.FrontEndAction.Continue)
										{
											// The new ClassVO is built from the validation data,
											// not the join response. It is added to _classes but
											// not to _classLookup.
											ClassVO classVo = new ClassVO(data);
											classVo.Type = "class";
											_classes.Add(classVo);
											callback(true, "", classVo);
										}
										else
										{
											callback(false, "Failed to authorize the user", null);
										}
									});
							});
					});
				return;
			}
			SolrarelProxy.instance.JoinClass(joiningCode, (desiredAction, response, data) =>
				{
					if(desiredAction == BackendProxy.FrontEndAction.Cancel)
					{
						callback(false, response.exceptionCode, null);
						return;
					}
					// On this path too, the joined class goes into _classes only and is not added
					// to _classLookup.
					ClassVO vo = new ClassVO(data);
					vo.Type = "class";
					_classes.Add(vo);
					callback(true, "", vo);
				});
		}

		private IEnumerator RoutineLoad()
		{
			yield return BaseWebFrontEndServiceProxy.WaitForServerCallback((tracker) =>
			{
				SolrarelProxy.instance.GetClasses((frontEndAction, response, data)=>
				{
					if(frontEndAction == BackendProxy.FrontEndAction.Continue)
					{
						HandleGetClasses(frontEndAction, response, data);
					}
					// The tracker is finished with the status code whether the request continued
					// or was cancelled.
					tracker.Finish(response.RawStatusCode);
					if(frontEndAction == BackendProxy.FrontEndAction.Cancel)
					{
						DispatchFailedToLoad("Failed to get the classes for the current user");
					}
				});
			});

			// Done without success means a failure was already dispatched, so the routine stops.
			if (IsDone && !Success)
			{
				yield break;
			}

			_loadedClassTotal = 0;
			foreach (string classID in _classesToLoad)
			{
				// All class requests start at once; their callbacks complete asynchronously and
				// raise _loadedClassTotal.
				LoadClass(classID);
			}

			// The wait ends when every class has reported or when the proxy becomes done, for
			// example after a failed class request.
			while (!IsDone && _loadedClassTotal < _classesToLoad.Count)
			{
				yield return null;
			}

			_classesToLoad.Clear();

			if (IsDone && !Success)
			{
				yield break;
			}

			if (!IsDone)
			{
				Debug.Log("[ClassProxy] Loaded");
				DispatchLoaded();
			}
			else
			{
				DispatchFailedToLoad("Class proxy failed to load");
			}
		}

        void HandleGetClasses(BackendProxy.FrontEndAction frontEndAction, BackendResponse response, JObject data)
        {
			// Extract the solrarel specific data
			List<JToken>	rootClasses = data.SelectTokens("$.generatedRoot.[*]").ToList();
			List<ClassVO>	classes = new List<ClassVO>();
			foreach(JToken cl in rootClasses)
			{
				// Only root entries whose type is "class" become ClassVOs; other entries are
				// ignored.
				if(cl.SelectToken("$.type").ToString() == "class" )
				{
					classes.Add(new ClassVO(cl));
				}
			}

			// The dummy class is created only for students; other users with no classes end up
			// with an empty list.
			if(classes.Count == 0 && UserProxy.instance.IsStudent)
			{
				// The dummy class is valid from now until 100 days from now.
				ClassVO dummyClass = new ClassVO(DUMMY_CLASS_ID, "TemporaryClass", System.DateTime.Now, System.DateTime.Now + new System.TimeSpan(100,0,0,0), "class");
				classes = new List<ClassVO>(new ClassVO[] { dummyClass });
				_classLookup.Add(DUMMY_CLASS_ID, dummyClass);
				Debug.LogWarning("<color=red>Student has no class, Creating temporary one</color>");
			}
			
			// SetClassesToLoad clears and refills the list, the lookup and the IDs, so the dummy
			// is registered again there.
			instance.SetClassesToLoad(classes);
        }

        
		private bool LoadClass(string classID)
		{
			// The dummy class makes no network calls and is completed synchronously.
			if (classID != DUMMY_CLASS_ID)
			{
				SolrarelProxy.instance.GetClassInformation(classID, (frontEndAction, WebResponse, groupInfo)=>
				{
					if(frontEndAction == BackendProxy.FrontEndAction.Cancel)
					{
						// The guard prevents a second failure dispatch once the proxy has already
						// failed.
						if(!IsDone || Success)
						{
							DispatchFailedToLoad("Failed to get required class information");
						}
					}
					else
					{
						SolrarelProxy.instance.GetClassMembers(classID, (frontEndAction2, WebResponse2, memberData) =>
						{
							if(frontEndAction2 == BackendProxy.FrontEndAction.Cancel)
							{
								if(!IsDone || Success)
								{
									DispatchFailedToLoad("Failed to get required class information");
								}
							}
							else
							{
								HandleClassLoaded(classID, groupInfo, memberData);
							}
						});
					}
				});
			}
			else
			{
				HandleClassLoaded(classID, null, null);
			}
			return true;
		}

		private void HandleClassLoaded(string classId, JObject groupData, JObject memberData)
		{
			// Only a call where all three arguments are missing is rejected; the dummy class
			// passes because its ID is set.
			if(string.IsNullOrEmpty(classId) && groupData == null && memberData == null)
			{
				Debug.LogWarning("failed to load class " + classId);
				return;
			}
			string bundleId = "";
			// A registered class is updated in place; an unknown ID gets a new ClassVO built from
			// groupData, and that VO is not added to the lookup.
			ClassVO vo = _classLookup.ContainsKey(classId) ? _classLookup[classId] : new ClassVO(groupData);
			if(groupData != null)
			{
				vo.UpdateTokenData(groupData);
				var subscriptions = groupData.SelectTokens("$.groupSubscriptions.[*]").ToList();
				if(subscriptions.Count == 0)
				{
					Debug.LogWarning("<color=red>No subscriptions for class ==> </color> " + groupData.SelectToken("$.id").ToString());
					// Without subscriptions bundleId stays empty, and the class is excluded from
					// GetClassesForTypeClass.
					vo.IsNavioClass = false; //there are no subscriptions for this class so we can't and shouldn't use it as a navio class.
				}
				else
				{
					if(subscriptions.Count > 1) { Debug.LogError("Classes with multiple courses are not supported, will take the first one."); }
					// Only the first subscription's bundle is used even when there are several.
					bundleId = subscriptions[0].SelectToken("productBundleId").ToString();
				}

				string classType = groupData.SelectToken("$.type").ToString();
				vo.Type = classType;
			}

			if(memberData != null)
			{
				var members = memberData.SelectTokens("$.generatedRoot[*]").ToList();
				foreach(var member in members)
				{
					if(member.SelectToken("userType").ToString() == "default")
					{
						// Members with any other userType are not added as students.
						vo.AddStudent(member); //all members in the generatedRoot with the userType = "default" are "Students".
					}
				}
			}
			
			// Classes without subscription data, such as the dummy, query with an empty bundleId.
			List<SubscriptionVO> retrievedSubscriptions = SubscriptionProxy.instance.GetSubscriptionsForBundleID(bundleId);
			vo.SetSubscriptions(retrievedSubscriptions);

			// This check stops a class that is already listed, such as a reloaded one, from being
			// added twice.
			if (!_classes.Contains(vo))
			{
				_classes.Add(vo);
			}
			// Reloads also increment the counter, not only the initial load.
			_loadedClassTotal++;

			if (classReloadedEvent != null)
			{
				classReloadedEvent(vo);
				classReloadedEvent = null;
			}
		}

		public bool HasClasses(bool filterOutDummyClass = true)
		{
			return HasClassesOfType(null, filterOutDummyClass);
		}

		public bool HasClassesOfType(string type, bool filterOutDummyClass = true)
		{
			return GetClassesCountOfType(type, filterOutDummyClass) > 0;
		}


		public int GetClassesCount(bool filterOutDummyClass = true)
		{
			return GetClassesCountOfType(null, filterOutDummyClass);
		}

		public int GetClassesCountOfType(string type, bool filterOutDummyClass = true)
		{
			if (_classes != null)
			{
				var list = GetClasses(filterOutDummyClass, type);
				if (filterOutDummyClass)
				{
					return list.Count(x => x.ClassId != DUMMY_CLASS_ID);
				}
				return list.Count;
			}
			return 0;
		}

		/// <summary>
		/// Passing a single null type yields classTypes = {null}, so no type filter is applied;
		/// this is how GetClassesCountOfType(null, …) counts all types.
		/// </summary>
		public List<ClassVO> GetClasses(bool filterOutDummyClass, params string[] classTypes)
		{
			// When neither filter applies, the internal list itself is returned, not a copy.
			List<ClassVO> classes = _classes;
			if (filterOutDummyClass)
			{
				classes = classes.Where(x => x.ClassId != DUMMY_CLASS_ID).ToList();
			}

			if (classTypes.Length > 0 && classTypes[0] != null)
			{
				classes = classes.Where(x => classTypes.Contains(x.Type)).ToList();
			}
			return classes;
		}

		public List<ClassVO> GetClasses()
		{
			// Returns the live internal list, including the dummy class if present.
			return _classes;
		}

		public ClassVO GetClassForID(string id)
		{
			ClassVO classVo = null;
			// An unknown ID returns null; a null ID makes TryGetValue throw.
			_classLookup.TryGetValue(id, out classVo);
			return classVo;
		}

		public void SetCurrentClass(ClassVO c)
		{
			// A null argument leaves the current class and classmates unchanged.
			if (c != null)
			{
				CurrentClass = c;
				// Classmates are sorted by full name.
				Classmates = c.Students.OrderBy(e => e.fullName).ToArray();
			}
		}

		public List<ClassVO> GetClassesForTypeClass()
		{
			// Returns non-dummy classes whose type is "class", ignoring case, and that are marked
			// as Navio classes, ordered by ClassId.
			return ClassProxy.instance.GetClasses(true).Where(x => x.Type.ToLower() == "class" && x.IsNavioClass == true).OrderBy(x => x.ClassId).ToList();
		}
	}
}

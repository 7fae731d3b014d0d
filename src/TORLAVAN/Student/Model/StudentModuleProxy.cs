/*
 * Singleton proxy that drives student navigation. Each Launch method raises the unit and activity
 * change events, builds a content-load descriptor and opens an iris transition overlay on the
 * shared ViewController, which then loads the target view. The proxy creates two scene prefabs
 * from Resources on first use. It keeps a ten-entry history of location views reported by the
 * ViewController and records which island asset IDs have been left. When the course changes for a
 * student user, it replaces the units scene's extra asset bundles with the new course's island
 * previews.
 */
using UView;
using TORLAVAN.Model;
using TORLAVAN.View;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Services;
using TORLAVAN.Student.View;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using TORLAVAN.Teacher.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.Teacher.View;
using TORLAVAN.RCF;
using Analytics;
using TORLAVAN.Content;

namespace TORLAVAN.Student.Model
{
	public class StudentModuleProxy : AbstractProxy
    {
        /// <summary>
        /// Every access goes through GetOrCreateProxy, which returns the shared instance.
        /// </summary>
        static public StudentModuleProxy instance { get { return GetOrCreateProxy<StudentModuleProxy>(); } }
        public SceneContent _sceneCharacterIntro;
        public SceneContent _sceneUnits;

        // =================================================================================================================
        // PROPERTIES --------------------------------------------------------------------------------------------------------

        public event System.Action<LessonVO, ActivitySetVO> OnActivityChanged = (a,b) => { };
		/// <summary>
		/// Both events start with an empty handler, so they can be raised without a null check.
		/// </summary>
		public event System.Action<UnitVO> OnUnitChanged = (a) => { };
        
        private ViewController _viewController;
        
		/// <summary>
		/// The first access fetches the controller from ViewControllerProxy and caches it. Later
		/// accesses fetch again only if Unity reports the cached object as destroyed.
		/// </summary>
		public ViewController viewController{
			get{
                // If we dont have a reference to a viewController yet
                if (_viewController == null)
                {
                    // GUAARANTEE one, at least, has been created.
                        _viewController = ViewControllerProxy.instance.GetViewController();
                }
				return _viewController;
			}
		}

        private List<Type> _locationHistory;

        /// <summary>
        /// The Scene for intro sequence of Characters
        /// </summary>
        public SceneContent sceneCharacterIntro
        {
            get
            {
                if (_sceneCharacterIntro == null)
                {
                    // Created once from the Resources prefab and cached. Unity's null check also
                    // catches a destroyed instance, which triggers a fresh copy.
                    _sceneCharacterIntro = GameObject.Instantiate(Resources.Load("SceneCharacterIntro") as SceneContent);
                }
                return _sceneCharacterIntro;
            }
        }

		/// <summary>
		/// The Scene for island selection
		/// </summary>
		public SceneContent sceneUnits {
			get {
				if (_sceneUnits == null) {
					_sceneUnits = GameObject.Instantiate (Resources.Load ("SceneUnits") as SceneContent);
				}
				return _sceneUnits;
			}
		}

		public string CurrentIslandAssetID{ get; private set; }
		public List<string> OpenedIslandAssetIDs{ get; private set; }
		public bool HasAlreadyOpenedCurrentIsland{
			get{return OpenedIslandAssetIDs.Contains (CurrentIslandAssetID);}
		}

        protected void Awake() {

            _locationHistory = new List<Type>();
			OpenedIslandAssetIDs = new List<string> ();
			// Placeholder that LaunchIsland adds to OpenedIslandAssetIDs on the first island
			// launch, before the first real ID replaces it.
			CurrentIslandAssetID = "initialNullValue";
            // Subscribed in Awake, while Start subscribes to the ViewController; both lists must
            // exist before any location event arrives.
            CourseProxy.instance.EventCourseChanged += HandleCourseChanged;
        }

        protected void Start()
        {
            viewController.EventShowStart += HandleShowStart;

            
        }

        public Type GetPreviousLocation(int history)
        {
            int locationCount = _locationHistory.Count;
            // history 0 is the most recent location. For example, with 5 entries, history 1 gives
            // index 3; any index outside the list gives null.
            int historyLocation = locationCount - history - 1;
            if(historyLocation >= 0 && historyLocation < locationCount)
            {
                return _locationHistory[historyLocation];
            }
            return null;
        }

        private void HandleShowStart(ViewController sender, Type view, ViewDisplayMode displayMode)
        {
            if(displayMode == ViewDisplayMode.Location)
            {
                _locationHistory.Add(view);
                // Caps the history at 10 entries by dropping the oldest.
                if(_locationHistory.Count > (10))
                {
                    _locationHistory.RemoveAt(0);
                }
            }
        }

        protected void OnDestroy()
        {
            // While quitting, the unsubscribe is skipped, so the viewController getter is not used
            // to reach ViewControllerProxy during teardown.
            if(!quitting)
            {
                viewController.EventShowStart -= HandleShowStart;
            }
        }

        // =================================================================================================================
        // INTERFACE ---------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Call this it leave the student module.
        /// </summary>
        public void Logout() {
            viewController.CloseAllOverlays();
        }

        public void LaunchUnits(object data, bool isImmediate = false)
        {
            
            // Null arguments tell listeners that no unit or activity is selected while the units
            // screen loads.
            OnActivityChanged(null, null);
            OnUnitChanged(null);
            
            var contentLoadVO = new ContentLoadVO(sceneUnits, typeof(ViewUnits), data,
                                                    LoadingMode.Standard, true, viewMode: ViewMode.Standard);
			// An immediate launch uses a 0 second transition instead of 0.75 seconds.
			var transitionVO = TransitionVO.To<ViewLoad> (isImmediate ? 0 : 0.75f, contentLoadVO, true, true, TransitionVO.TransitionType.IrisIn);
			viewController.OpenOverlay<OverlayTransition> (transitionVO);
        }

		public void LaunchIsland(object data, bool isImmediate = false)
		{

            // data must resolve to a unit, because unitVO is passed on and its assetID is read at
            // the end.
            var unitVO = GetUnit(data);

			OnActivityChanged(null, null);
			OnUnitChanged(unitVO);

			var contentLoadVO = new ContentLoadVO(unitVO, typeof(ViewLessons), data,
                                                    LoadingMode.Standard, true, viewMode: ViewMode.Standard);
            var transitionVO = TransitionVO.To<ViewLoad> (isImmediate ? 0 : 0.75f, contentLoadVO, true, true, TransitionVO.TransitionType.IrisIn);
			viewController.OpenOverlay<OverlayTransition> (transitionVO);

			// The island being left is recorded once, before the new ID is stored. Launching A,
			// then B, then A gives opened [initialNullValue, A, B] with current A, so
			// HasAlreadyOpenedCurrentIsland is then true.
			if (!OpenedIslandAssetIDs.Contains (CurrentIslandAssetID)) {
				OpenedIslandAssetIDs.Add (CurrentIslandAssetID);
			}
			CurrentIslandAssetID = unitVO.assetID;

		}

        public void LaunchActivity(ActivitySetVO vo, Type targetLocation, ViewMode viewMode = ViewMode.Standard)
        {
			// Activities always use Reload loading mode with the standard 0.75 second transition.
			var loadingMode = LoadingMode.Reload;

			var transition = TransitionVO.To<ViewLoad> (
				0.75f,
				new ActivityContentLoadVO (vo, vo, targetLocation, vo, loadingMode, viewMode),
				true, true, TransitionVO.TransitionType.IrisIn);
			
			// Listeners get the lesson and activity before the transition overlay opens.
			var lesson = CourseProxy.instance.FindLessonForActivity (vo);
			OnActivityChanged (lesson, vo);

			viewController.OpenOverlay<OverlayTransition> (transition);
        }

		public void LaunchCharacterIntro()
		{
			var contentLoadVO = new ContentLoadVO(sceneCharacterIntro, typeof(ViewCharacterIntro), null, LoadingMode.Standard, true, viewMode: ViewMode.Standard);
			var transitionVO = TransitionVO.To<ViewLoad> (0.75f, contentLoadVO, true, true, TransitionVO.TransitionType.IrisIn);
			viewController.OpenOverlay<OverlayTransition> (transitionVO);
		}
        /// <summary>
        /// Resolves a unit, a lesson or an activity set to its unit through CourseProxy; any other
        /// type, or null, returns null.
        /// </summary>
        public UnitVO GetUnit(object data)
        {
            UnitVO unit = null;

            if (data is UnitVO) {
                unit = data as UnitVO;
            }
            else if(data is LessonVO) {
                unit = CourseProxy.instance.FindUnitForLesson(data as LessonVO);
            }
            else if(data is ActivitySetVO) {
                unit = CourseProxy.instance.FindUnitForLesson(CourseProxy.instance.FindLessonForActivity(data as ActivitySetVO));
            }

            return unit;
        }

        private void HandleButtonBackBtn()
        {
            Logout();
        }

        #region Button callbacks
        void OnlineSupportBtn()
        {
            Application.OpenURL(LocalisationController.instance.GetString("urlErrorOnlineSupport"));
        }

		/// <summary>
		/// Closes every overlay, then relaunches the units screen with no data.
		/// </summary>
		void ReDownloadBtn()
		{
			viewController.CloseAllOverlays ();

			// Redownload All
			LaunchUnits (null);
		}
        void HandleButtonRetry() {
			viewController.CloseAllOverlays ();
			LaunchUnits (null);
		}
        #endregion

        /// <summary>
        /// Release all resources loaded for previously selected course.
        /// Adds the island preview asset bundles for the new course.
        /// </summary>
        private void HandleCourseChanged(CourseProxy sender) {

            // Users who are not students keep the current bundles.
            if(!UserProxy.instance.IsStudent) {
                return;
            }

            // First unload all bundles for the previously selected course.
            sceneUnits.ClearAdditionalBundles();

            // Load all Island Unit Asset Bundles for the new course.
            var units = CourseProxy.instance.GetAllCourseUnits(CourseProxy.instance.CurrentCourse);
            for(int i = 0; i < units.Count; i++) {
                UnitVO unitData = units[i];
                // Units without a matching island asset are skipped; the others add their preview
                // prefab's bundle to the units scene.
                IslandAsset islandAssetData = DataProxy.instance.GetIslandAsset(unitData.assetID);
                if(islandAssetData != null) {
					Debug.Log ("Looking for island asset: " + unitData.assetID);
                    sceneUnits.AddAssetBundle (islandAssetData.islandPreviewPrefab.assetBundle);
                }
            }
        }
    }
}

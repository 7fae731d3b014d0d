/*
 * Drives an island scene: it moves the player over the NavMesh from taps, selects lesson nodes,
 * and plays the intro and a two-part outro. Awake gathers scenery items, the ordered lesson nodes
 * and a prop clicker, and Start records the player's start position. Setup must run before
 * PlayIntro or either outro part, because it loads the island asset they spawn prefabs from.
 * OnSceneUpdate runs each frame: it cancels walks while popups are open, fires the pending arrival
 * callback once the player stops, and turns mouse input into movement or node selection.
 * isPlayingIntroOrOutro guards the intro and outro coroutines, and each one registers this object
 * as an input blocker while it plays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Services;
using TORLAVAN.RCF;
using TORLAVAN.Student;
using TORLAVAN.Student.Model;
using TORLAVAN.Student.View;
using TORLAVAN.UMA;
using Analytics;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;
using TORLAVAN.Content;

namespace TORLAVAN.Islands {
public class IslandSceneController : MonoBehaviour
{
	[Header("Scene Components")]
	[SerializeField, FormerlySerializedAs("player")]
	PlayerController _player;
	[SerializeField, FormerlySerializedAs("guide")]
	GuideController _guide;
	[SerializeField] private IslandAudioController _audioController;
	[SerializeField] private IslandCameraController _cameraController;
	[SerializeField] private LessonStructure lessonStructure;

	/// <summary>
	/// Runs once the player arrives after a node walk. MovePlayToWorldPosition, StopPlayer and
	/// JumpPlayerTo all clear it, so SelectArea assigns it only after starting the move.
	/// </summary>
	System.Action doOnReachedDestination;
	/// <summary>
	/// True while JumpOnTheNode runs; OnSceneUpdate ignores tap input during that time.
	/// </summary>
	bool inAnimation;
	/// <summary>
	/// Set when a node walk starts, so that holding the button used to pick the node does not
	/// redirect the player; it is cleared on mouse up.
	/// </summary>
	bool hasJustSetTargetNode;
	private ClickablePropClicker clicker;
	private Animator outroAnimator;
	/// <summary>
	/// Set once outro part one has played or been skipped. After that, entering the finish area
	/// shows the next-unit control instead of replaying the outro.
	/// </summary>
	private bool outroOneFinished;
	private bool isPlayingIntroOrOutro;
	private UnitVO unit;


	/// <summary>Location information for all scenery items set up by artists.</summary>
	public SceneryItem[] sceneryItems { get; private set; }
	public LessonStructure LessonStructure { get { return lessonStructure; } }
	public FinishFlagController Finish { get { return lessonStructure.Finish; } }
	protected float _sceneAlpha { get; private set; }
	/// <summary>
	/// Set by a node walk. OnSceneUpdate clears it and runs the pending callback once the agent no
	/// longer has a path.
	/// </summary>
	protected bool _waitingForPlayerToStop { get; private set; }

	private IslandAsset islandAsset;

	public LessonNode selectedNode { get; private set; }
	public PlayerController player { get { return _player; } }
	public IslandCameraController cameraController { get { return _cameraController; } }
	public List<LessonNode> lessonNodes { get; private set; }
	public Vector3 PlayerStart { get; private set; }

	public GameObject FireWorks { get; set; }
	/// <summary>
	/// Hashed once, so the outro can set the EndLevel bool on many animators by id.
	/// </summary>
	public static int END_LEVEL_PARAMETER = Animator.StringToHash("EndLevel");

	public delegate void LessonNodeSelectedEvent(LessonNode area);
	public delegate void ItemSelectedEvent(SceneryItem item);
	public delegate void IslandSceneControllerEvent();

	/// <summary>
	/// Each of these events starts with an empty delegate, so raising it works even with no
	/// subscribers.
	/// </summary>
	public event LessonNodeSelectedEvent EventNodeSelected = delegate {};
	public event LessonNodeSelectedEvent EventNodeDeselected = delegate {};
	public event IslandSceneControllerEvent EventIntroComplete = delegate {};

	private ViewLessons _viewLessons;
	/// <summary>
	/// Looked up on first use and cached; the scene search repeats while none is found.
	/// </summary>
	private ViewLessons ViewLessons {
		get {
			if (_viewLessons == null) {
				_viewLessons = FindFirstObjectByType<ViewLessons>();
			}
			return this._viewLessons;
		}
	}
	
	// Initialization
	protected void Awake()
	{
		_sceneAlpha = 1f;
		//Find all scenery items in this scene
		sceneryItems = FindObjectsByType<SceneryItem>(FindObjectsSortMode.None);
        // lessonStructure and _cameraController must both be assigned in the inspector before
        // Awake runs.
        lessonNodes = lessonStructure.GetNodesInOrder();
		// The clicker is added at runtime, and its per-frame hover result blocks tap input in
		// OnSceneUpdate.
		clicker = gameObject.AddComponent<ClickablePropClicker>();
		clicker.AssignCamera(_cameraController.cameraScene);
	}

	protected void Start()
	{
		// Captured in Start, after Awake, from the player's placed position; the intro later warps
		// the player back here.
		PlayerStart = player.transform.position;
		player.StartPosition = PlayerStart;
	}

	protected void OnDestroy()
	{
		// The proxy may be null at this point, so the blocker is unregistered only when it exists.
		InputBlockerProxy inst = InputBlockerProxy.instance;
		if (inst != null)
		{
			InputBlockerProxy.instance.UnregisterBlocker(this);
		}
	}

	public virtual float sceneAlpha { get { return _sceneAlpha; } set { _sceneAlpha = value; } }

	/// <summary>Initial call before the scene has physically been added.</summary>
	public virtual void Setup(UnitVO unit) {
		this.unit = unit;

		// A FinishIslandScript must exist in the loaded scene; it is given this controller.
		var inst = FindFirstObjectByType<FinishIslandScript>();
		inst.SceneController = this;

		_guide.Setup(unit);
		_guide.locked = true;
		// The island asset comes from the current module's island ID and supplies the intro and
		// outro prefabs.
		islandAsset = DataProxy.instance.GetIslandAsset(StudentModuleProxy.instance.CurrentIslandAssetID);
		// For an already passed unit, outro part one is skipped unless the debug flag asks to show
		// it. Skipping needs FireWorks to be assigned before Setup is called.
		if (StudentProgressProxy.instance.IsUnitPassed(unit)) {
			if (!DebugProxy.IsDebugShowOutro)
				SkipFirstOutroPart();
		}
	}

	/// <summary>
	/// Called with a point to walk to while the player is in the finish area. Nothing happens
	/// during an intro or outro, or before the unit is passed. Otherwise the first entry plays
	/// outro part one, and later entries show the next-unit control.
	/// </summary>
	public void InsideFinishTrigger(Vector3 walkToPoint) {
		if (!isPlayingIntroOrOutro) {
			if (StudentProgressProxy.instance.IsUnitPassed(unit)) {
				if (!outroOneFinished) {
					PlayOutro(walkToPoint);
				} else {
					if (ViewLessons != null) {
						ViewLessons.SetNextUnitVisibility(true);
					}
				}
			}
		}
	}

	public void HasLeftTrigger() {
		ViewLessons.SetNextUnitVisibility(false);
	}

	/// <summary>
	/// Spawns the intro prefab, then waits on its Animator in a coroutine.
	/// </summary>
	public void PlayIntro() {
		var obj = Instantiate(islandAsset.IntroAnimationPrefab);
		if (!isPlayingIntroOrOutro) {
			StartCoroutine(WaitingForIntroToFinish(obj.GetComponent<Animator>()));
		}
	}

	/// <summary>
	/// Hides both characters and waits for the intro animator's finished behaviour. It then closes
	/// the entrance door, hides the HUD camera, warps the player to its start and puts both
	/// characters into IslandIntro. After half a second it polls the player's animator until it
	/// reports finished. Only then does it restore input and the HUD, destroy the intro object and
	/// raise EventIntroComplete.
	/// </summary>
	private IEnumerator WaitingForIntroToFinish(Animator animator) {
		isPlayingIntroOrOutro = true;
		InputBlockerProxy.instance.RegisterBlocker(this);
		yield return _player.SetCharacterVisibility(false);
		yield return _guide.SetCharacterVisibility(false);
		while (!animator.GetBehaviour<AnimatorFinishedComponent>().Finished) {
			yield return null;
		}
		CloseDoorIfAny();
		// The HUD camera is the world camera of the Canvas above ViewLessons; disabling its object
		// hides the HUD during the cinematic.
		var hud = FindFirstObjectByType<ViewLessons>().GetComponentInParent<Canvas>().worldCamera;
		var hudCamObj = hud.gameObject;
		hudCamObj.SetActive(false);
		var playerController = _player.GetComponentInChildren<UMACharacterController>();
		var guideController = _guide.GetComponentInChildren<UMACharacterController>();
		JumpPlayerTo(PlayerStart);
		playerController.state = CharacterState.IslandIntro;
		guideController.state = CharacterState.IslandIntro;
		yield return _player.SetCharacterVisibility(true);
		yield return _guide.SetCharacterVisibility(true);
		yield return new WaitForSeconds(0.5f);
		while (!playerController.animator.GetBehaviour<AnimatorFinishedComponent>().Finished) {
			yield return null;
		}
		InputBlockerProxy.instance.UnregisterBlocker(this);
		hudCamObj.SetActive(true);
		Destroy(animator.gameObject);
		DispatchIntroComplete();
		isPlayingIntroOrOutro = false;
	}

	/// <summary>
	/// Used for an already passed unit. It shows the fireworks and spawns the outro with its
	/// QuickSkip bool set, keeping outroAnimator for PlayOutro2.
	/// </summary>
	public void SkipFirstOutroPart() {
		FireWorks.SetActive(true);
		outroAnimator = Instantiate(islandAsset.OutroAnimationPrefab).GetComponent<Animator>();
		outroAnimator.SetBool("QuickSkip", true);
		outroOneFinished = true;
	}

	/// <summary>
	/// walkToPos is flattened to the player's height before the coroutine samples the NavMesh
	/// within 2 units of it.
	/// </summary>
	public void PlayOutro(Vector3 walkToPos) {
		//Modify it according to player level
		walkToPos.y = player.transform.position.y;

		if (!isPlayingIntroOrOutro) {
			StartCoroutine(PlayOutroAnimation(walkToPos));
		}
	}

	/// <summary>
	/// Outro part one starts the player walking toward the target, fades out, shows the fireworks
	/// and spawns the outro prefab. It then hides both characters and the HUD camera. After the
	/// behaviour tagged "pause" finishes, it restores them and input and marks part one done;
	/// outroAnimator stays alive for part two.
	/// </summary>
	public IEnumerator PlayOutroAnimation(Vector3 walkToPos) {
		isPlayingIntroOrOutro = true;
		InputBlockerProxy.instance.RegisterBlocker(this);
		var playerTargetPos = GetNavmeshPointCloseTo(walkToPos);
		MovePlayToWorldPosition(playerTargetPos);
		yield return StartCoroutine(FadeOut());
		FireWorks.SetActive(true);
		outroAnimator = Instantiate(islandAsset.OutroAnimationPrefab).GetComponent<Animator>();

		yield return _player.SetCharacterVisibility(false);
		yield return _guide.SetCharacterVisibility(false);
		var hud = FindFirstObjectByType<ViewLessons>().GetComponentInParent<Canvas>().worldCamera;
		var hudCamObj = hud.gameObject;
		hudCamObj.SetActive(false);

		// The outro animator is expected to carry a finished behaviour with the "pause"
		// identifier, which marks the end of part one.
		var comp = outroAnimator.GetBehaviours<AnimatorFinishedComponent>().FirstOrDefault(x => x.Identifier == "pause");
		while (!comp.Finished) {
			yield return null;
		}

		yield return _player.SetCharacterVisibility(true);
		yield return _guide.SetCharacterVisibility(true);
		hudCamObj.SetActive(true);
		InputBlockerProxy.instance.UnregisterBlocker(this);

		outroOneFinished = true;
		isPlayingIntroOrOutro = false;
	}

	/// <summary>
	/// Shared by both outro parts. After a half-second pause it opens an iris-in OverlayTransition,
	/// skips one frame, and then yields each frame until the transition stops fading.
	/// </summary>
	public IEnumerator FadeOut() {
		//Wait a little
		yield return new WaitForSeconds(0.5f);
		// FadeOut
		var transition = ViewControllerProxy.instance.GetViewController().OpenOverlay(typeof(OverlayTransition), new TransitionVO(null, 1f, null, true, false, TransitionVO.TransitionType.IrisIn)) as OverlayTransition;
		yield return null;
		while (transition.IsFading) {
			yield return null;
		}
		//Wait a little
		yield return null;
	}

	/// <summary>
	/// Outro part two relies on outroAnimator, which PlayOutro or SkipFirstOutroPart has already
	/// spawned.
	/// </summary>
	public void PlayOutro2() {
		if (!isPlayingIntroOrOutro) {
			StartCoroutine(PlayOutro2Animation());
		}
	}

	/// <summary>
	/// Fades out, restarts the fireworks, hides the HUD camera and sets EndLevel on every Animator
	/// in the outro, then hides and stops the player. Once the behaviour with no identifier
	/// finishes, it restores input, destroys the outro and launches the next unit's island. If
	/// there is no next unit, it relaunches the course's first unit.
	/// </summary>
	public IEnumerator PlayOutro2Animation() {
		isPlayingIntroOrOutro = true;
		InputBlockerProxy.instance.RegisterBlocker(this);
		yield return StartCoroutine(FadeOut());
		// Disabling before enabling puts the fireworks object through a fresh activation, even
		// when it was already active.
		FireWorks.SetActive(false);
		FireWorks.SetActive(true);

		var hud = FindFirstObjectByType<ViewLessons>().GetComponentInParent<Canvas>().worldCamera;
		var hudCamObj = hud.gameObject;
		hudCamObj.SetActive(false);

		// Includes inactive children. GetComponentsInChildren already returns the root's own
		// Animator, so outroAnimator receives the bool twice.
		var list = new List<Animator>(outroAnimator.GetComponentsInChildren<Animator>(true).ToList());
		list.Add(outroAnimator);
		foreach (var anim in list) {
			// An exception from one animator is swallowed, so the remaining animators still get
			// EndLevel.
			try {
				anim.SetBool(END_LEVEL_PARAMETER, true);
			} catch { }
		}

		yield return _player.SetCharacterVisibility(false);
		StopPlayer();

		// Part two ends when the behaviour whose identifier is null or empty reports finished.
		var comp = outroAnimator.GetBehaviours<AnimatorFinishedComponent>().FirstOrDefault(x => String.IsNullOrEmpty(x.Identifier));
		while (!comp.Finished) {
			yield return null;
		}
		InputBlockerProxy.instance.UnregisterBlocker(this);
		Destroy(outroAnimator.gameObject);
		var currentCourse = CourseProxy.instance.CurrentCourse;
		// When GetNextUnit returns null, the first unit of the current course is launched through
		// LaunchUnits instead of LaunchIsland.
		var nextUnit = StudentProgressProxy.instance.GetNextUnit(unit);
		if (nextUnit == null) {
			nextUnit = StudentProgressProxy.instance.GetFirstUnitFromCurrentCourse();
			StudentModuleProxy.instance.LaunchUnits(nextUnit);
		}
		else {
			StudentModuleProxy.instance.LaunchIsland(nextUnit);
		}
	}

	// Scene events
	public virtual void OnSceneStart(bool lessonsComplete) {
    }

    public virtual void OnSceneEnd() {
		//Stop sounds
		if (_audioController != null) {
			_audioController.StopAll();
		}
	}

	/// <summary>
	/// The order matters: popup cancellation, arrival checks, the shader position and prop hover
	/// all run before the input gate. That way walks still finish and callbacks still fire on
	/// frames when input is blocked.
	/// </summary>
	public virtual void OnSceneUpdate(bool blocked) {
		// An open popup cancels any walk in progress and drops its callback, except while an intro
		// or outro is playing.
		if (player.agent.hasPath && InputBlockerProxy.instance.HasActivePopups && !isPlayingIntroOrOutro) {
			Debug.Log($"{this} OnSceneUpdate 1.");
			doOnReachedDestination = null;
			player.agent.ResetPath();
			return;
		}
		else if (_waitingForPlayerToStop && !player.agent.hasPath) {
			_waitingForPlayerToStop = false;
			Debug.Log($"{this} OnSceneUpdate 2. {doOnReachedDestination}");
			if (doOnReachedDestination!=null) {
				Debug.Log($"{this} OnSceneUpdate 3.");
				doOnReachedDestination();
				doOnReachedDestination = null;
			}
		}
		// Being within 0.5 units of the path's last corner also counts as arrival. For example, at
		// 0.4 units the path resets and the callback runs now, and the branch above only clears
		// _waitingForPlayerToStop on the next frame.
		if (player.agent && player.agent.hasPath) {
			var corners = player.agent.path.corners;
			if (Vector3.Distance(player.transform.position, corners[corners.Length - 1]) < 0.5f) {
				player.agent.ResetPath();
				Debug.Log($"{this} OnSceneUpdate 4. {doOnReachedDestination}");
				if (doOnReachedDestination != null) {
					Debug.Log($"{this} OnSceneUpdate 5.");
					doOnReachedDestination();
					doOnReachedDestination = null;
				}
			}
		}
		// Shaders read the player's position each frame through this global.
		Shader.SetGlobalVector("_PlayerWorldPosition", player.transform.position);
		var isHovering = clicker.UpdateProps();
		if (blocked || inAnimation || isHovering || InputBlockerProxy.instance.HasActivePopups) {
			return;
		}
		// Holding the button keeps steering the player to the pointer, unless the press has just
		// picked a node.
		if (Input.GetMouseButton(0)) {
			var position = Input.mousePosition;
			if (!hasJustSetTargetNode) {
				MovePlayerToScreenPosition(position);
			}
		}
		if(Input.GetMouseButtonUp(0)) {
			hasJustSetTargetNode = false;
		}
		// A new press either deselects the current node or selects the first unlocked node, in
		// lessonNodes order, whose collider the ray hits.
		if(Input.GetMouseButtonDown(0)) {
			var castRay = _cameraController.cameraScene.ScreenPointToRay(Input.mousePosition);
			//if selected node, deselect node
			if (selectedNode != null) {
				DeselectArea();
			} else {
				//Raycast
				RaycastHit hit;
				for (int i = 0; i < lessonNodes.Count; i++) {
					var lessonNode = lessonNodes[i];
					if (lessonNode.IsUnlocked && lessonNode.Collider.Raycast(castRay, out hit, float.MaxValue)) {
						lessonNode.Tap();
						SelectArea(lessonNode);
						break;
					}
				}
			}
		}
		// Audio steps only while no sting is playing, and only on frames that passed the input
		// gate above.
		if (!MusicProxy.instance.IsStingPlaying && _audioController != null) {
			_audioController.Step();
		}
	}

	/// <summary>
	/// Halts the agent and drops any pending callback. isStopped stays true until
	/// MovePlayToWorldPosition sets it back to false.
	/// </summary>
	public void StopPlayer() {
		_waitingForPlayerToStop = false;
		player.agent.isStopped = true;
		player.agent.ResetPath();
		Debug.Log($"{this} StopPlayer 1.");
		doOnReachedDestination = null;
	}

	/// <summary>
	/// Warp moves the agent without pathing, after StopPlayer has cleared its path and callback.
	/// </summary>
	public void JumpPlayerTo(Vector3 target, bool addOffset=true) {
		Debug.Log("new player pos: " + target + ",  old player pos: " + player.transform.position);
		StopPlayer();
		player.agent.ResetPath();
		player.agent.Warp(target);
		doOnReachedDestination = null;
		Debug.Log($"{this} JumpPlayerTo 1.");
	}

	/// <summary>
	/// Waits 0.8 or 0.1 seconds, holds the Teleporting state for two frames, then returns to Idle.
	/// </summary>
	public IEnumerator PlayerTeleportAnimation(bool waitInitially) {
		yield return new WaitForSeconds(waitInitially ? 0.8f : 0.1f);

		var playerController = _player.GetComponentInChildren<UMACharacterController>();
		playerController.state = CharacterState.Teleporting;
		yield return null;
		yield return null;
		playerController.state = CharacterState.Idle;
	}
	/// <summary>
	/// Inactive nodes are ignored, so a list with no active incomplete nodes, including an empty
	/// list, gives true.
	/// </summary>
	public bool HasIslandBeenCompleted() {
		foreach (var lessonNode in lessonNodes) {
			if (!lessonNode.IsComplete && lessonNode.gameObject.activeInHierarchy) {
				return false;
			}
		}
		return true;
	}
	/// <summary>
	/// First tries a hit on the NavMesh layer within 100 units. Otherwise it intersects the ray
	/// with the horizontal plane at the player's height and samples the NavMesh within 10 units of
	/// that point. If both fail, the tap is ignored.
	/// </summary>
	public void MovePlayerToScreenPosition(Vector3 mousePosition) {
		Plane plane = new Plane(Vector3.up, player.transform.position);
		var stage = _cameraController.cameraScene;
		Ray ray = stage.ScreenPointToRay(mousePosition);
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, 100f, LayerMask.GetMask("NavMesh"))) {
			Debug.DrawLine(hit.point, hit.point + Vector3.up * 0.5f, Color.green, 10f);
			MovePlayToWorldPosition(hit.point);
		} else {
			float distance = 0.0f;
			if (plane.Raycast(ray, out distance)) {
				Debug.DrawLine(hit.point, hit.point + Vector3.up * 0.5f, Color.yellow, 10f);
				NavMeshHit sampleHit;
				if (NavMesh.SamplePosition(ray.GetPoint(distance), out sampleHit, 10f, NavMesh.AllAreas)) {
					MovePlayToWorldPosition(sampleHit.position);
				}
			}
		}
	}
	/// <summary>
	/// Drops any pending callback first. Only a complete path is applied; a partial or failed path
	/// leaves the agent unchanged.
	/// </summary>
	public void MovePlayToWorldPosition(Vector3 worldPosition, bool showRing=false) {
		if (doOnReachedDestination != null) {
			Debug.Log($"{this} MovePlayerToWorldPosition 1.");
			doOnReachedDestination = null;
		}
		var NavMeshPath = new NavMeshPath();
		if (player.agent.CalculatePath(worldPosition, NavMeshPath)) {
			if (NavMeshPath.status == NavMeshPathStatus.PathComplete) {
				player.agent.path = NavMeshPath;
				player.agent.isStopped = false;
				if (showRing) {
					AudioProxy.instance.Play("buttonTap", "Interface");
				}
			}
		} else {
			Debug.DrawLine(worldPosition, worldPosition + Vector3.up * 0.75f, Color.red, 10f);
		}
	}

	/// <summary>
	/// Selects every node whose Lesson equals lesson; if several match, the last one ends up as
	/// selectedNode.
	/// </summary>
	public void SelectArea(LessonVO lesson, bool teleportUser = false, bool openActvitiySelectOverlayWhenTeleporting = false, bool showTeleportAnimation = false) {
		for (int i = 0; i < lessonNodes.Count; i++) {
			if (lessonNodes[i].Lesson == lesson) {
				SelectArea(lessonNodes[i], teleportUser, openActvitiySelectOverlayWhenTeleporting, showTeleportAnimation);
			}
		}
	}
	
	/// <summary>
	/// Teleporting warps onto the NavMesh near the node and can raise EventNodeSelected at once,
	/// after the camera focus, or both. Walking instead targets a point 5 units from the node
	/// toward the player. For example, with the player at (10,0,0) and the node at the origin, the
	/// target is (5,0,0), snapped to the NavMesh within 2 units.
	/// </summary>
	public void SelectArea(LessonNode lessonNode, bool teleportUser = false, bool openActvitiySelectOverlayWhenTeleporting = false, bool showTeleportAnimation = false)
	{
		Debug.Log("<color=cyan>Selected lesson node: " + lessonNode + "</color>");
		selectedNode = lessonNode;
		var navMeshPointCloseByPlayer = GetNavmeshPointCloseTo(lessonNode.transform.position);
		if(!teleportUser) {
			Analytics.AnalyticsTrackerProxy.instance.RegisterButtonClick("Node Walked");
		}
		if(teleportUser) {
			JumpPlayerTo(navMeshPointCloseByPlayer, false);
			var playerController = _player.GetComponentInChildren<UMACharacterController>();
			playerController.state = CharacterState.Idle;
			if (openActvitiySelectOverlayWhenTeleporting) {
				HandleAreaSelectComplete();
			}
			if (showTeleportAnimation) {
				StartCoroutine(PlayerTeleportAnimation(false));
				_cameraController.SetCameraHardFocus(lessonNode, true, () => {
					if (!InputBlockerProxy.instance.HasActivePopups) {
						HandleAreaSelectComplete();
					}
				});
			}
		}else {
			_waitingForPlayerToStop = true;
			var dir = player.transform.position - lessonNode.transform.position;
			dir.y = 0;
			navMeshPointCloseByPlayer = GetNavmeshPointCloseTo(lessonNode.transform.position - dir.normalized * (-5f));
			// If the player is already within 2 units of that point, it jumps onto the node at
			// once without walking.
			if ((navMeshPointCloseByPlayer - player.agent.transform.position).magnitude < 2f) {
				Debug.Log("DoReachedDestination Start 1.");
				StartCoroutine(JumpOnTheNode(lessonNode));
				return;
			}
			MovePlayToWorldPosition(navMeshPointCloseByPlayer);
			hasJustSetTargetNode = true;
			doOnReachedDestination = () => {
				Debug.Log("DoReachedDestination Start 2.");
				StartCoroutine(JumpOnTheNode(lessonNode));
			};
		}
	}

	/// <summary>
	/// Raises EventNodeDeselected with the old node, releases the camera focus, and only then
	/// clears selectedNode.
	/// </summary>
	public void DeselectArea() {
		Debug.Log("<color=cyan>Deselected lesson node: " + selectedNode + "</color>");
		_waitingForPlayerToStop = false;
		if(EventNodeDeselected != null) {
			EventNodeDeselected(selectedNode);
		}
         _cameraController.RemoveCameraHardFocus();
		selectedNode = null;
	}

	/// <summary>
	/// Draws a cyan line from the agent through each corner of its current path.
	/// </summary>
	protected void OnDrawGizmos() {
		if (player.agent) {
			var corners = player.agent.path.corners;
			var last = player.agent.transform.position;
			for (int i = 0; i < corners.Length; i++) {
				Gizmos.color = Color.cyan;
				Gizmos.DrawLine(last, corners[i]);
				last = corners[i];
			}
		}
	}

	protected void DispatchIntroComplete() {
		if(EventIntroComplete != null) {
			EventIntroComplete();
		}
	}

	/// <summary>
	/// Turns the player to face the node and starts the camera focus, whose callback raises
	/// EventNodeSelected when no popup is open. It then moves the player to a NavMesh point near
	/// the node over 1.2 seconds. inAnimation blocks input throughout.
	/// </summary>
	private IEnumerator JumpOnTheNode(LessonNode lessonNode, bool firstRotate = true) {
		Debug.Log($"[{this}] JumpOnTheNode 1.");
		inAnimation = true;
		var controller = _player.GetComponentInChildren<UMACharacterController>();
		Debug.Log($"[{this}] JumpOnTheNode 2.");
		StopPlayer();
		Debug.Log($"[{this}] JumpOnTheNode 3.");
		var originalPos = player.transform.position;
		var originalRotation = player.transform.rotation;
		Debug.Log($"[{this}] JumpOnTheNode 4.");
		var targetPos = lessonNode.transform.position;
		targetPos.y = player.transform.position.y;
		Debug.Log($"[{this}] JumpOnTheNode 5.");
		player.transform.LookAt(targetPos, Vector3.up);
		var targetRotation = player.transform.rotation;
		Debug.Log($"[{this}] JumpOnTheNode 6.");
		if (firstRotate) {
			controller.state = CharacterState.Walking;
			float delta = 0f;
			while (delta < 1f) {
				// At 60 fps, delta grows by about 0.067 per frame, so the turn takes about 15
				// frames, or a quarter second.
				delta += Time.deltaTime * 4f;
				player.transform.rotation = Quaternion.Lerp(originalRotation, targetRotation, delta);
				yield return null;
			}
		}
		Debug.Log($"[{this}] JumpOnTheNode 7.");
		// Pointing towards the button target pos
		var playerTargetPos = GetNavmeshPointCloseTo(lessonNode.transform.position);
		_cameraController.SetCameraHardFocus(lessonNode, false, () => {
			if (!InputBlockerProxy.instance.HasActivePopups) {
				HandleAreaSelectComplete();
			}
		});
		Debug.Log($"[{this}] JumpOnTheNode 8.");
		controller.state = CharacterState.Jumping;
		Debug.Log($"[{this}] JumpOnTheNode 9.");
		yield return null;
		float t = 0f;
		while (t < 1f) {
			t += Time.deltaTime / 1.2f;
			// The player stays in place until t passes 0.525 (about 0.63 s), then moves twice as
			// fast as t. When the loop ends near t = 1, the factor is about 0.95, and JumpPlayerTo
			// below covers the rest.
			player.transform.position = Vector3.Lerp(originalPos, playerTargetPos, Mathf.Clamp01(t - 0.525f) * 2f);
			yield return null;
		}
		Debug.Log($"[{this}] JumpOnTheNode 10.");
		JumpPlayerTo(playerTargetPos, false);
		inAnimation = false;
		Debug.Log($"[{this}] JumpOnTheNode 11.");
		controller.state = CharacterState.Idle;
	}

	private void CloseDoorIfAny() {
		// Sets CloseDoor on the first Animator under the object tagged entranceDoor; it does
		// nothing if either is missing.
		var t = GameObject.FindWithTag("entranceDoor");
		if (t != null) {
			var animator = t.GetComponentInChildren<Animator>();
			if (animator != null) {
				animator.SetTrigger("CloseDoor");
			}
		}
	}

	/// <summary>
	/// Samples the nearest NavMesh point within 2 units of pos, searching all areas (mask -1).
	/// </summary>
	private Vector3 GetNavmeshPointCloseTo(Vector3 pos){
		NavMeshHit sampleHit;
		NavMesh.SamplePosition(pos, out sampleHit, 2f, -1);
		return sampleHit.position;
	}

	/// <summary>
	/// Raises EventNodeSelected for the current selectedNode, after a camera focus finishes or a
	/// teleport asks for it.
	/// </summary>
	private void HandleAreaSelectComplete() {
		if (EventNodeSelected != null) {
			EventNodeSelected(selectedNode);
		}
	}
}
}

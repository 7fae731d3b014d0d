/*
 * Relays finish-trigger contact to the island scene controller. IsInTrigger(true) starts a
 * two-frame countdown that LateUpdate uses up, reporting "inside" while it runs and "left" once it
 * reaches zero.
 */
using TORLAVAN;
using TORLAVAN.Core;
using TORLAVAN.Islands;
using TORLAVAN.Model;
using UnityEngine;

public class FinishIslandScript : MonoBehaviour {

	public IslandSceneController SceneController { get; set; }

	[SerializeField]
	private Transform walkToPlayerPoint;

	[SerializeField]
	private GameObject fireWorks;

	private int triggerTime = -1;

	public void Start() {
		FindFirstObjectByType<IslandSceneController>().FireWorks = this.fireWorks;
	}

	public void LateUpdate() {

		// Example: IsInTrigger(true) sets the count to 2. The frames at 2 and 1 report inside, the
		// frame at 0 reports left, and at -1 the script stays idle until it is set again.
		if (triggerTime > 0) {
			this.SceneController.InsideFinishTrigger(this.walkToPlayerPoint.position);
		} else if (triggerTime == 0) {
			this.SceneController.HasLeftTrigger();
		}

		if (triggerTime > -1)
			triggerTime--;
	}

	public void IsInTrigger(bool value) {
		if (value) {
			triggerTime = 2;
		}
	}
}

/*
 * In Awake, writes a random value between 0 and 1 into the offset float of the child Animator, so
 * each instance gets its own offset. Logs a warning when there is no Animator.
 */
using UnityEngine;

public class RandomizeCycleOffset : MonoBehaviour {

    private readonly int OFFSET_HASH = Animator.StringToHash("offset");

	void Awake() {
        Animator animator = GetComponentInChildren<Animator>();
        if (animator != null) {
                        animator.SetFloat(OFFSET_HASH, Random.value);
        } else {
            Debug.LogWarning(string.Format("Object {0} does not have an animator!", gameObject.name), gameObject);
        }
	}

}

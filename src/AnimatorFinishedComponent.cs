/*
 * Animator state behaviour whose Finished flag is true while the animator is in the state it is
 * attached to, and false after it leaves. Identifier lets callers tell several such behaviours
 * apart.
 */
using UnityEngine;

public class AnimatorFinishedComponent : StateMachineBehaviour
{
    [SerializeField]
    private string identifier;

    public string Identifier => identifier;

    public bool Finished { get; private set; }

    public override void OnStateEnter(
        Animator animator,
        AnimatorStateInfo stateInfo,
        int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);
        Finished = true;
    }

    public override void OnStateExit(
        Animator animator,
        AnimatorStateInfo stateInfo,
        int layerIndex)
    {
        base.OnStateExit(animator, stateInfo, layerIndex);
        Finished = false;
    }
}

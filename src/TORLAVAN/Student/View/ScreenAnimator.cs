/*
 * Plays a named intro or outro state on the Animator of the same GameObject and returns a
 * coroutine that ends when that state has played through. One string serves as both trigger and
 * state name, so each must match a trigger and a layer 0 state.
 */
using System.Collections;
using UnityEngine;

namespace TORLAVAN.Student.View
{
    public class ScreenAnimator : MonoBehaviour
    {
        [SerializeField] private string intro = "intro";
        [SerializeField] private string outro = "outro";

        private Animator animator;
        private Animator Animator
        {
            get
            {
                if( animator == null )
                {
                    animator = GetComponent<Animator>();
                }

                return animator;
            }
        }

        public YieldInstruction PlayIntro( float delay = 0 )
        {
            return StartCoroutine( WaitForClip( intro, delay ) );
        }

        public YieldInstruction PlayOutro( float delay = 0 )
        {
            return StartCoroutine( WaitForClip( outro, delay ) );
        }

        private IEnumerator WaitForClip( string stateName, float delay = 0 )
        {
            if( delay > 0 )
            {
                // Unscaled time keeps the delay in real seconds even when Time.timeScale is 0.
                float now = Time.unscaledTime;
                float end = now + delay;

                while( now < end )
                {
                    now = Time.unscaledTime;
                    yield return null;
                }
            }

            Animator.SetTrigger( stateName );

            AnimatorStateInfo stateInfo = Animator.GetCurrentAnimatorStateInfo( 0 );

            // Waits until the Animator has actually entered the state, since the trigger only
            // takes effect on a later Animator update.
            while( stateInfo.IsName( stateName ) == false )
            {
                stateInfo = Animator.GetCurrentAnimatorStateInfo( 0 );
                yield return null;
            }

            // Ends when layer 0 leaves the state or its normalizedTime reaches 1, one full play of
            // the clip.
            do
            {
                stateInfo = Animator.GetCurrentAnimatorStateInfo( 0 );
                yield return null;
            }
            while( stateInfo.IsName( stateName ) && stateInfo.normalizedTime < 1f );
        }
    }
}

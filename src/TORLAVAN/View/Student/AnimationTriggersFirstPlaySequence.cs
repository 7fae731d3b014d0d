/*
 * Animation hooks for a sequence with three character controllers and a car. SetAnimators must run
 * before any other method, because each one reads the stored controllers. Masie and Jet get their
 * female and selectionScreen flags set before each trigger or walk change; the player's animator
 * is driven directly without them.
 */
namespace TORLAVAN.View.Student
{
    using TORLAVAN.UMA;

    using UnityEngine;

    public class AnimationTriggersFirstPlaySequence : MonoBehaviour
    {
        private UMACharacterController _masie;
        private UMACharacterController _jet;
        private UMACharacterController _player;

        public Transform car;

        public void SetAnimators(UMACharacterController player, UMACharacterController jet, UMACharacterController masie)
        {
            _player = player;
            _jet = jet;
            _masie = masie;
        }

        public void PlayMasieJump()
        {
            SetBasicParams(_masie, true);
            _masie.animator.SetTrigger("Select");
        }

        public void PlayJetJump()
        {
            SetBasicParams(_jet, false);
            _jet.animator.SetTrigger("Select");
        }

        public void PlayMasieJumpHigh()
        {
            SetBasicParams(_masie, true);
            _masie.animator.SetTrigger("JumpHigh");
        }

        public void PlayJetJumpHigh()
        {
            SetBasicParams(_jet, false);
            _jet.animator.SetTrigger("JumpHigh");
        }

        public void PlayPlayerJumpHigh()
        {
            _player.animator.SetTrigger("JumpHigh");
        }

        public void PlayMasieLandInSeat()
        {
            SetBasicParams(_masie, true);
            _masie.animator.SetTrigger("LandInSeat");
        }

        public void PlayJetLandInSeat()
        {
            SetBasicParams(_jet, false);
            _jet.animator.SetTrigger("LandInSeat");
        }

        public void PlayPlayerLandInSeat()
        {
            _player.animator.SetTrigger("LandInSeat");
        }

        /// <summary>
        /// Flips the Walking bool, so each call alternates between walking and stopping.
        /// </summary>
        public void ToggleMasieWalk()
        {
            SetBasicParams(_masie, true);
            _masie.animator.SetBool("Walking", !_masie.animator.GetBool("Walking"));
        }

        public void ToggleJetWalk()
        {
            SetBasicParams(_jet, false);
            _jet.animator.SetBool("Walking", !_jet.animator.GetBool("Walking"));
        }

        public void TogglePlayerWalk()
        {
            _player.animator.SetBool("Walking", !_player.animator.GetBool("Walking"));
        }

        /// <summary>
        /// Moves each character's parent transform, not the character itself, under the car.
        /// Passing true keeps their world positions, so they do not jump when re-parented.
        /// </summary>
        public void ParentCharactersToCar()
        {
            _masie.transform.parent.SetParent(car, true);
            _jet.transform.parent.SetParent(car, true);
            _player.transform.parent.SetParent(car, true);
        }

        /// <summary>
        /// The female flag is true for Masie and false for Jet; selectionScreen is always set to
        /// true.
        /// </summary>
        private void SetBasicParams(UMACharacterController controller, bool female)
        {
            controller.animator.SetBool("female", female);
            controller.animator.SetBool("selectionScreen", true);
        }
    }
}

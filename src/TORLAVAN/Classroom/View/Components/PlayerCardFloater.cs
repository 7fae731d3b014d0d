/*
 * Plays the reward, punish or instant animation on a card's score floater. Each trigger is set
 * only while the animator's GameObject is active, and the trigger hashes are computed once per
 * instance.
 */
using UnityEngine;

namespace TORLAVAN.Classroom.View.Components
{
    public class PlayerCardFloater : MonoBehaviour
    {
        [SerializeField]
        private Animator animator;

        private readonly int HASH_REWARD = Animator.StringToHash("reward");
        private readonly int HASH_PUNISH = Animator.StringToHash("punish");
        private readonly int HASH_INSTANT = Animator.StringToHash("instant");

        public void Reward()
        {
            if(animator.gameObject.activeSelf)
                animator.SetTrigger(HASH_REWARD);
        }

        public void Punish()
        {
            if (animator.gameObject.activeSelf)
                animator.SetTrigger(HASH_PUNISH);
        }

        public void Display()
        {
            if (animator.gameObject.activeSelf)
                animator.SetTrigger(HASH_INSTANT);
        }
    }
}

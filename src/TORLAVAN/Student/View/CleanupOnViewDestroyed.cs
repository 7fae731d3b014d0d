/*
 * Destroys its own GameObject one frame after a watched view raises OnViewDestroyed, taking the
 * view from the inspector or else from its children.
 */
using System.Collections;
using UnityEngine;
using UView;
using UnityEngine.SceneManagement;

namespace TORLAVAN.Student.View
{
    public class CleanupOnViewDestroyed : MonoBehaviour
    {
        public AbstractView view;

        private void Start()
        {
            if (view == null)
            {
                view = gameObject.GetComponentInChildren<AbstractView>();
            }

            // With no view found nothing is subscribed and the object stays alive.
            if (view != null)
            {
                view.OnViewDestroyed += View_OnViewDestroyed;
            }
        }

        private void OnDestroy()
        {
            // Unsubscribes so a view that outlives this object no longer calls back into it.
            if (view != null)
            {
                view.OnViewDestroyed -= View_OnViewDestroyed;
            }
        }

        private void View_OnViewDestroyed()
        {
            StartCoroutine( WaitAndDestroy() );
        }

        private IEnumerator WaitAndDestroy()
        {
            yield return null;

            Destroy( gameObject );
        }
    }
}

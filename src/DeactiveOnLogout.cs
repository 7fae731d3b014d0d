/*
 * Destroys its GameObject when the user logs out, and unsubscribes from the static logout event
 * once destroyed.
 */
using TORLAVAN.Model;
using UnityEngine;

public class DeactiveOnLogout : MonoBehaviour
{
    private void Start()
    {
        UserProxy.OnLogout += HandleLogout;
    }

    private void HandleLogout()
    {
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        UserProxy.OnLogout -= HandleLogout;
    }
}

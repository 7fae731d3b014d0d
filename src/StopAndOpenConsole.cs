/*
 * Logs a pause message on its first Update, then on the next frame shows the debug console at once
 * and destroys its own GameObject.
 */
using UnityEngine;
using Opencoding.Console;

public class StopAndOpenConsole : MonoBehaviour
{
    private int count = 0;

    // Update is called once per frame
    public void Update()
    {
        if (count > 0)
        {
            DebugConsole.Instance.ShowConsoleInstantly();
            Destroy(this.gameObject);
            return;
        }
        Debug.Log("==> Pausing the application, webcalls may be broken beyond this point in the log");
        count++;
    }
}

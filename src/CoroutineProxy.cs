/*
 * Gives code that is not a MonoBehaviour a shared proxy object that can run Unity coroutines.
 */
using System.Collections;

public class CoroutineProxy : TORLAVAN.Model.AbstractProxy
{
    public static CoroutineProxy instance
    {
        get { return GetOrCreateProxy<CoroutineProxy>(); }
    }

public UnityEngine.YieldInstruction StartRoutine(IEnumerator routine)
	{
		return this.StartCoroutine (routine);
	}
}

// Stand-in for iTween: animation is plain, so ScaleTo sets the target scale at once.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType { easeOutBack }

    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2)
            table[args[i]] = args[i + 1];
        return table;
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        object scale = args["scale"];
        target.transform.localScale = scale is Vector3 v ? v : Vector3.one * System.Convert.ToSingle(scale);
    }
}

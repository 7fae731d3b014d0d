/*
 * Destroys the whole GameObject as soon as this component wakes, not only the component.
 */
using UnityEngine;

public class DestroyOnAwake : MonoBehaviour
{


    void Awake()
    {
        GameObject.Destroy(base.gameObject);
    }


}

using UnityEngine;

/// <summary>
/// Start is empty, so this component has no runtime effect.
/// </summary>
public class TestDectecion : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    }

    
}

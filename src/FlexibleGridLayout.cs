/*
 * Once at Start, divides grid cell size and spacing by camera aspect over 1.7560976 minus 0.15;
 * for example, aspect 2.0 shrinks them about 1.245 times.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlexibleGridLayout : MonoBehaviour {

    float defaultRatio16_9 = 1.777133f;
    float buffer = 0.15f;
    GridLayoutGroup layout;
	// Use this for initialization
	void Start () {
        defaultRatio16_9 = 1.7560976f;
        defaultRatio16_9 -= buffer;


        layout = GetComponent<GridLayoutGroup>();
        layout.cellSize /= (Camera.main.aspect / defaultRatio16_9);
        layout.spacing /= (Camera.main.aspect / defaultRatio16_9);
    }

}

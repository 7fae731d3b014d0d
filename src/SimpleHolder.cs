/*
 * An empty component with no behaviour; only its presence on an object matters.
 */
using UnityEngine;

public class SimpleHolder : MonoBehaviour{}

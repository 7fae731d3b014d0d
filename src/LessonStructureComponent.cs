/*
 * Base class for lesson parts that a Traverse pass visits; each part returns a bool result.
 */
using UnityEngine;

public abstract class LessonStructureComponent : MonoBehaviour {
    public abstract bool Traverse(bool animate);
}

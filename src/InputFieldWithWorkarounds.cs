/*
 * Adds nothing to CustomInputFieldOutline; it exists only as a separate component type.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputFieldWithWorkarounds : CustomInputFieldOutline
{
}

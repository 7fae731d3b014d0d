using UnityEngine.UI;

/// <summary>
/// This component stops localization from being added.
/// </summary>
public class UnlocalisedText : Text
{}

public class SceneConstants
{
	//Appears to be no other way to have constant selector strings
	public const string PLAYER_TAG = "PlayerCostume";	

    /// <summary>
    /// Must match a layer name in the project's layer settings.
    /// </summary>
    public const string LAYER_CLICKABLE_PROP = "ClickableProps";
}

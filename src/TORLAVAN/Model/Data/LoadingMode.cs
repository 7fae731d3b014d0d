namespace TORLAVAN.Model.Data
{
	/// <summary>
	/// How ViewLoad treats its content: load it, load it again, or unload it.
	/// </summary>
	public enum LoadingMode
	{
		Standard,
		Reload,
		Unload
	}
}

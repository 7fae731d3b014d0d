namespace TORLAVAN
{
	/// <summary>
	/// A downloaded content file: its full path on disk and its path below RCFConstants.ContentPath
	/// ("/rcf/..." or "/projects/...").
	/// </summary>
	public interface IRCFContentPath
	{
		string AbsolutePath { get; }
		string RelativePath { get; }
	}
}

/// <summary>
/// A native web view that opens a page.
/// </summary>
public interface IWebWiew
{
	void LaunchURL(string url);
}

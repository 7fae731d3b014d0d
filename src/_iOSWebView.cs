/*
 * Implements IWebWiew with a LaunchURL that does nothing when called.
 */
using UnityEngine;
 
public class _iOSWebView : IWebWiew {

	public void LaunchURL( string url )
	{
	}

}

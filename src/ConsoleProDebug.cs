using UnityEngine;

// This is an interface between your game and the ConsPro console.

public static class ConsoleProDebug
{
	// Write to the console AND a Console Pro filter called inFilterName
	public static void LogToFilter( string inLog, string inFilterName )
	{
		// Console Pro reads the CPAPI command on the second line. inFilterName is inserted without
		// escaping, so a quote in it breaks the command.
		Debug.Log( inLog + "\nCPAPI:{\"cmd\":\"Filter\" \"name\":\"" + inFilterName + "\"}" );
	}

	// Create or update the value the value of inName in the watch window.
	// The list is alpha sorted by inName.
	// string name must not include any quotes (`"`), equals sign (`=`) or semicolon (`;`).
	public static void Watch( string inName, string inValue )
	{
		// The watch entry is keyed by inName, so logging the same name again updates it.
		Debug.Log( inName + " : " + inValue + "\nCPAPI:{\"cmd\":\"Watch\" \"name\":\"" + inName + "\"}" );
	}

	public static void Clear()
	{
	}
}

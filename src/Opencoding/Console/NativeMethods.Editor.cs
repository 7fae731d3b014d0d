using Opencoding.Shared.Utils;
using UnityEngine;

namespace Opencoding.Console
{
	internal static class NativeMethods
	{
		public static void SendEmail(Email email)
		{
			throw new System.InvalidOperationException("Emailing is not supported on this platform. Please contact support@console-support.example and I'll do my best to support it!");
		}

		public static void CopyTextToClipboard(string text)
		{
			TextEditor textEditor = new TextEditor
			{
				text = text
			};
			// Copy only copies the current selection, so selecting all first is what puts the
			// whole string on the clipboard.
			textEditor.SelectAll();
			textEditor.Copy();
		}

		public static float GetNativeScreenScaleFactor()
		{
			return 1f;
		}
	}
}

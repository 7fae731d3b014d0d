using System.Collections.Generic;
using TORLAVAN.RCF;

namespace TORLAVAN
{
	/// <summary>
	/// A content file path split into its full path and its part below RCFConstants.ContentPath,
	/// which keeps its leading separator.
	/// </summary>
	public class RCFContentPath : IRCFContentPath
	{
		public string AbsolutePath { get; private set; }
		public string RelativePath { get; private set; }

		public RCFContentPath(string absolutePath)
		{
			AbsolutePath = absolutePath;
			string root = RCFConstants.ContentPath;
			RelativePath = absolutePath.StartsWith(root) ? absolutePath.Substring(root.Length) : absolutePath;
		}

		public static RCFContentPath[] ConvertAll(List<string> absolutePaths)
		{
			return absolutePaths.ConvertAll(p => new RCFContentPath(p)).ToArray();
		}
	}
}

/*
 * Download tracker for a preloaded unit. Two trackers are equal when their units have the same id;
 * the hash comes from the unit object.
 */
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;

namespace TORLAVAN.Model.Data
{
	/// <summary>Info used when downloading a unit</summary>
	public class UnitDownloadVO : ContentGroupDownload
	{
		public readonly UnitPreloadVO unit;

		public UnitDownloadVO(UnitPreloadVO unit, bool isAutoDownload): base(unit,isAutoDownload) {
			this.unit = unit;
		}

		public override int GetHashCode ()
		{
			return unit.GetHashCode ();
		}
		public override bool Equals (object obj)
		{
			var other = obj as UnitDownloadVO;
			return other != null && other.unit.id == unit.id;
		}
	}
}

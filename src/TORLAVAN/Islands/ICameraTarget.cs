using UnityEngine;

namespace TORLAVAN.Islands
{
	/// <summary>
	/// Something the island camera can focus on.
	/// </summary>
	public interface ICameraTarget
	{
		/// <summary>
		/// Whether the camera eases to the target's height instead of jumping to it.
		/// </summary>
		bool smoothY { get; }

		Transform target { get; }

		CameraTargetProperties properties { get; }
	}
}

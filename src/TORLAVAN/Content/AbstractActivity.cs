/*
 * Base MonoBehaviour for activities. Setup sets IsSetup back to false, and a subclass then calls
 * DispatchSetup to mark setup as done and record in HasLoaded whether it succeeded. By default
 * UnloadActivity is a coroutine that waits one frame, and the other virtual hooks do nothing.
 */
using System.Collections.Generic;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Services;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;
using UnityEngine;

namespace TORLAVAN.Content {
public abstract class AbstractActivity : MonoBehaviour
{
	public delegate void ActivityCompleteEvent(AbstractActivity sender, ActivityResultVO result);
	public delegate void ActivityEvent(AbstractActivity sender);

	#region Properties
	public bool IsStandalone { get; set; }
	public bool HasLoaded { get; protected set; }
	public bool IsSetup { get; private set; }
	#endregion
	
	#region Initialization
	protected virtual void OnDestroy()
	{
	}
	
	public virtual void Setup(ActivitySetVO activity, bool useTeacherUI, ViewMode viewMode = ViewMode.Standard)
	{
		IsSetup = false;
	}

	#endregion
	
	#region Cleanup
	public virtual System.Collections.IEnumerator UnloadActivity()
	{
		yield return null;
	}
	#endregion
	
	#region Dispatcher
	/// <summary>
	/// Only the first call after Setup has any effect. Later calls return early, so HasLoaded keeps
	/// the first success value until Setup resets IsSetup.
	/// </summary>
	protected void DispatchSetup(bool success = true)
	{
		if (IsSetup) {
			 return;
		}
		IsSetup = true;
		HasLoaded = success;
	}
	#endregion

	public virtual void OnPresentationSettingsChanged(bool text, bool audio)
	{
	}
}
}

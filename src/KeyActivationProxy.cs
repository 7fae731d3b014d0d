/*
 * Loads by showing the login overlay for key activation and waiting until ActivationSuccess
 * records an outcome. True dispatches loaded; false dispatches a failure with an abort message.
 */
using TORLAVAN.Model;
using TORLAVAN.Student.View;
using System.Collections;

public class KeyActivationProxy : AbstractLoadableProxy
{
	public static KeyActivationProxy instance {
		get {
			return TORLAVAN.Model.AbstractProxy.GetOrCreateProxy<KeyActivationProxy> ();
		}
	}

	public override void Load()
	{
		base.Load ();
		this.StartCoroutine (this.RoutineLoad());
	}

	/// <summary>
	/// Null means no outcome yet. Load does not reset it, so a later Load after an outcome finishes
	/// at once.
	/// </summary>
	public bool? finishedValue;
	public void ActivationSuccess(bool value)
	{
		this.finishedValue = value;
	}

	private IEnumerator RoutineLoad()
	{
		ViewControllerProxy.instance.GetViewController ().OpenOverlay (typeof(ViewLogin), new LoginScreenData(UserProxy.instance.IsTeacher,true,true,false), false);
		while (this.finishedValue.HasValue == false) {
			yield return null;
		}
		if (this.finishedValue.Value == true) {
			this.DispatchLoaded ();
		} else {
			this.DispatchFailedToLoad ("User aborted key activation", true);
		}
	}
}

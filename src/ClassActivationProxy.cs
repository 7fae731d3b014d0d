/*
 * Opens the ViewClassMissing overlay, then holds back the loaded signal until a caller uses
 * SetStatus to move the status away from Unknown. Skip and Finished both end the wait in the same
 * way, so this proxy always reports loaded and never reports a failure.
 */
using TORLAVAN.View;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ClassActivationProxy : TORLAVAN.Model.AbstractLoadableProxy
{
	public static global::ClassActivationProxy instance {
		get {
			return TORLAVAN.Model.AbstractProxy.GetOrCreateProxy<global::ClassActivationProxy> ();
		}
	}

	public enum Status
	{
		Unknown,
		Skip,
		Finished
	}

	public ClassActivationProxy.Status CurrentStatusValue { get; private set; }

	public override void Load()
	{
		base.Load ();
		this.StartCoroutine (this.RoutineLoad());
	}

	public void SetStatus(ClassActivationProxy.Status newStatus)
	{
		this.CurrentStatusValue = newStatus;
	}

	private IEnumerator RoutineLoad()
	{
		GameObject viewControllerGameObject = GameObject.Find ("_ViewController");
		// GameObject.Find returns null when no object with that name is in the scene, so the view
		// controller object must exist before Load runs.
		UView.ViewController viewController = viewControllerGameObject.GetComponent<UView.ViewController>();
		viewController.OpenOverlay (typeof(ViewClassMissing), null, false);
		while (this.CurrentStatusValue == ClassActivationProxy.Status.Unknown) {
			yield return null;
		}
		this.DispatchLoaded ();
		yield break;
	}
}

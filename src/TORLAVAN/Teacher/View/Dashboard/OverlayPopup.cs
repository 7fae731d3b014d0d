/*
 * Base for modal popups. On show it blocks input via the RCF loader, registers its camera for the
 * overlay, scales its container up from 0.85 and fades in a backdrop. On hide it reverses both
 * tweens and releases input only after the fade-out finishes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TORLAVAN.View;
using UView;

namespace TORLAVAN.Teacher.View.Dashboard
{
	public abstract class OverlayPopup : AbstractTORLAVANView
	{
		private const float kScale = 0.85f;

		[SerializeField]
		private Image _imageFade;
		[SerializeField]
		private RectTransform _container;
		[SerializeField]
		private Camera uiCamera;

		/// <summary>
		/// Created in OnShowStart and used by OnHideComplete and DestroyView, so the popup must be
		/// shown before either runs.
		/// </summary>
		RCFInputBlocker rcfInputBlocker;

		protected override void OnShowStart(object data)
		{
			RCF.RCFLoader rcfLoader = FindFirstObjectByType<RCF.RCFLoader>();
			rcfInputBlocker = new RCFInputBlocker(rcfLoader, this);

			TORLAVAN.Model.OverlayAndroidProxy.instance.AddCameraToOverlayIfAvailable(uiCamera, true);
			rcfInputBlocker.BlockInput();
			_imageFade.color = UtilsColor.WithAlpha(_imageFade.color, 0);
			_container.localScale = new Vector3(kScale, kScale, kScale);
			// Killing existing tweens first stops a hide animation still running from fighting the
			// new show animation.
			DOTween.Kill(_container);
			_container.DOScale(Vector3.one, 0.4f).SetEase(Ease.OutBack).OnComplete(OnShowComplete);
			DOTween.Kill(_imageFade);
			_imageFade.DOColor(UtilsColor.WithAlpha(_imageFade.color, 0.274f), 0.3f, false).SetEase(Ease.OutQuad);
			base.OnShowStart(null);
		}

		protected override void OnHideStart()
		{
			DOTween.Kill(_container);
			_container.DOScale(Vector3.one * kScale, 0.25f).SetEase(Ease.InBack);
			DOTween.Kill(_imageFade);
			// OnHideComplete is tied to the 0.3 s fade rather than the 0.25 s scale, so input
			// unblocks after both animations end.
			_imageFade.DOColor(UtilsColor.WithAlpha(_imageFade.color, 0), 0.3f, false).SetEase(Ease.InQuad).OnComplete(OnHideComplete);
			TORLAVAN.Model.OverlayAndroidProxy.instance.RemoveCamera(uiCamera);
			base.OnHideStart();
		}

		protected override void OnHideComplete()
		{
			rcfInputBlocker.UnblockInput();
			base.OnHideComplete();
		}

		public override void DestroyView()
		{
			base.DestroyView();
			rcfInputBlocker.Dispose();
		}
	}
}

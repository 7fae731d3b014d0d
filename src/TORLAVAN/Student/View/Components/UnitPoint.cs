/*
 * Shows one unit on the overview map as a labelled icon button and scales it in or out with
 * DOTween.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TORLAVAN.Islands;
using TORLAVAN.Content;
using TORLAVAN.Model;
using TORLAVAN.Model.Services;
using TORLAVAN.Model.Data;
using TORLAVAN.RCF;

namespace TORLAVAN.Student.View.Components
{
	public class UnitPoint : MonoBehaviour
	{
		[Header("Components")]

		[SerializeField]
		private Image _imageIcon;
		[SerializeField]
		private Text _textLabel;
		[SerializeField]
		private Button _button;

		[Header("Sprites")]

		[SerializeField]
		private Sprite _spriteLocked;

		public UnitArea area { get; private set; }

		public Button button { get { return _button; } }


		public void Setup(UnitArea area, int index)
		{
			this.area = area;

			_textLabel.text = area.Unit.title;

			// Locked units show the shared locked sprite; other units load their overview icon
			// from the asset bundle named by the unit's island asset.
			if ((StudentProgressProxy.instance.IsUnitLocked(area.Unit)))
			{
				_imageIcon.sprite = _spriteLocked;
			}
			else
			{
				var assetPackage = DataProxy.instance.GetIslandAsset(area.Unit.assetID);
				_imageIcon.sprite = AssetBundleService.LoadAsset<Sprite>(assetPackage.spriteOverviewIcon.assetName, assetPackage.spriteOverviewIcon.assetBundle);
			}
		}

		public void Show(float delay)
		{
			transform.localScale = new Vector3(0, 0, 0);
			// Killing the running tween first lets Show and Hide interrupt each other; Hide only
			// shrinks the point and leaves it active.
			DOTween.Kill(transform);
			transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack).SetDelay(delay);
		}

		public void Hide()
		{
			DOTween.Kill(transform);
			transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack);
		}
	}
}

/*
 * Fills a unit badge with island art loaded from an asset bundle, the title and a 1-based number.
 * The unit counts as unlocked when StudentProgressProxy does not report it locked and it has at
 * least one lesson. That flag picks the island tint and which container is shown. It also decides
 * whether one LessonBadges clone per lesson is created under the scroll container.
 */
using DG.Tweening;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Services;
using TORLAVAN.RCF;
using TORLAVAN.UMA;
using UnityEngine;
using UnityEngine.UI;

using TORLAVAN.Student.Model;

using System.Collections.Generic;

namespace TORLAVAN.Student.View.Components
{
  public class UnitBadges : MonoBehaviour
  {
    [Header( "Components" )]
    [SerializeField] Text _textTitle;
    [SerializeField] Text _textNumber;
    [SerializeField] Image _imageIsland;

    [SerializeField] Transform _containerLessons;
    [SerializeField] Transform _containerLocked;
    [SerializeField] Transform _containerScroll;

    [Header( "Prefabs" )]
    [SerializeField] LessonBadges _prefabLessonBadges;

    public void Setup( UnitVO unit, int index )
    {
      Content.IslandAsset assetVO = DataProxy.instance.GetIslandAsset( unit.assetID );
      
      _imageIsland.sprite = AssetBundleService.LoadAsset<Sprite>( assetVO.spriteFullsize.assetName, assetVO.spriteFullsize.assetBundle );
      // Resizes the image to the loaded sprite's pixel size.
      _imageIsland.SetNativeSize();

      _textTitle.text = unit.title;
      _textNumber.text = ( index + 1 ).ToString();

      List<LessonVO> lessons = unit.lessons;
      // A unit with no lessons is shown as locked even if progress reports it open.
      bool unlocked = StudentProgressProxy.instance.IsUnitLocked( unit ) == false && lessons.Count > 0;

      if ( unlocked )
      {
        _imageIsland.color = new Color32( 255, 255, 255, 255 );
      }
      else
      {
        // Locked islands are drawn as a dark silhouette at alpha 92 of 255.
        _imageIsland.color = new Color32( 0, 0, 0, 92 );
      }

      if ( unlocked )
      {
        _containerLocked.gameObject.SetActive( false );
        _containerLessons.gameObject.SetActive( true );
      }
      else
      {
        _containerLocked.gameObject.SetActive( true );
        _containerLessons.gameObject.SetActive( false );
      }

      if ( unlocked )
      {
        for ( int i = 0, count = lessons.Count; i < count; i++ )
        {
          LessonVO lesson = lessons[i];
          // Clones are added without removing earlier ones, so a second Setup call appends another
          // set.
          LessonBadges clone = GameObject.Instantiate( _prefabLessonBadges, _containerScroll, false );
          clone.Setup( lesson );
        }
      }
    }
  }
}

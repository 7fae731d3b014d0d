/*
 * Lesson content asset exposing read-only references to its icon sprite and model prefab, located
 * through AssetReference rather than direct object links.
 */
namespace TORLAVAN.Content
{
	using UnityEngine;
	
	[CreateAssetMenu( menuName = "Content/Lesson")]
	public  class LessonAsset : AbstractContentAsset
	{
		[SerializeField,AssetReference(typeof(Sprite))]
		private AssetReference	_referenceSpriteIcon;
		
		[SerializeField,AssetReference(typeof(GameObject))]
		private AssetReference	_referencePrefabModel;
		
		public AssetReference spriteIcon { get { return _referenceSpriteIcon; } }
		
		public AssetReference prefabModel { get { return _referencePrefabModel; } }
	}
}

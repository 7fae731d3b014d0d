/*
 * Task card content asset with a category and an icon, both stored as plain strings rather than
 * asset references.
 */
namespace TORLAVAN.Content
{
	using UnityEngine;
	
	[CreateAssetMenu( menuName = "Content/Classroom/Task Card")]
	public class TaskCardAsset : AbstractContentAsset
	{
		[SerializeField]
		private string _category;
		
		[SerializeField]
		private string _spriteIcon;

		public string category { get { return _category; } }

		public string spriteIcon { get { return _spriteIcon; } }

	}
}

/*
 * ScriptableObject base with a serialized id that is read back upper-cased.
 */
using UnityEngine;

namespace TORLAVAN.Content {
public abstract class AbstractContentAsset : ScriptableObject
{
	[SerializeField]
	private string _id;

	public string id {
		get { return _id.ToUpper(); }
		set { _id = value; }
	}
}
}

/*
 * Serializable grouping of items under one category name.
 */
using UnityEngine;
using System;

namespace TORLAVAN.UMA
{
	[Serializable]
	public class UMACharacterItemSet
	{
		public string categoryName;
		public UMACharacterItem[] itemArray;
	}
}

/*
 * Links one unit to its scene area and to its neighbouring areas through Previous and Next.
 */
using System;
using UnityEngine;
using TORLAVAN.Student.View.Components;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model;

namespace TORLAVAN.Islands
{
	public class UnitArea : MonoBehaviour 
	{
		public UnitArea Previous { get; set; }
		public UnitArea Next { get; set; }
		public UnitVO Unit { get; private set; }

		public void Setup(UnitVO unit)
		{
			Unit = unit;
		}

		public override string ToString ()
		{
			// Throws if called before Setup has assigned a unit.
			return Unit.ToString ();
		}

		/// <summary>
		/// Orders areas by GameObject name, usable as a Comparison for List.Sort.
		/// </summary>
		public static int Compare(UnitArea u1, UnitArea u2)
		{
			return String.Compare (u1.gameObject.name, u2.gameObject.name);
		}
	}
}

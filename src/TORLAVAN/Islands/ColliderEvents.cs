/*
 * Re-raises this object's trigger enter and exit callbacks as events, so other components can
 * react to a collider they don't own.
 */
using System;
using UnityEngine;

namespace TORLAVAN.Islands
{
	[RequireComponent(typeof(Collider))]
	public class ColliderEvents : MonoBehaviour
	{
		/// <summary>
		/// The no-op initial handlers make invoking the event safe even with no subscribers.
		/// </summary>
		public event Action<Collider> onTriggerEnter = (a) => {};
		public event Action<Collider> onTriggerExit = (a) => {};

		private void OnTriggerEnter(Collider other)
		{
			onTriggerEnter(other);
		}

		private void OnTriggerExit(Collider other)
		{
			onTriggerExit(other);
		}
	}
}

/*
 * Tracks which objects currently block input; input counts as blocked while at least one
 * registered object remains.
 */
using TORLAVAN.Model;
using System.Collections.Generic;
using UnityEngine;

namespace TORLAVAN.Model
{
    public class InputBlockerProxy : AbstractProxy
    {
        public static InputBlockerProxy instance { get { return GetOrCreateProxy<InputBlockerProxy>(); } }
        public readonly List<object> Popups = new List<object>();

        public bool HasActivePopups => Popups.Count > 0;
        
        /// <summary>
        /// Registering the same object twice adds it only once, so a single UnregisterBlocker call
        /// clears it.
        /// </summary>
        public void RegisterBlocker(object registree)
        {
            if (!Popups.Contains(registree))
            {
                Popups.Add(registree);
            }
        }

        public void UnregisterBlocker(object registree)
        {
            Popups.Remove(registree);
        }
    }
}

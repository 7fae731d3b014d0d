/*
 * Queues actions from any thread and runs them in this proxy's Update.
 */
using System;
using System.Collections.Generic;
using TORLAVAN.Model;
using UnityEngine;

namespace TORLAVAN.RCF {
    public class MainThreadCallbackService : AbstractLoadableProxy {

        private List<Action> CallBacks = new List<Action>();

        public static MainThreadCallbackService instance {
            get {
                return GetOrCreateProxy<MainThreadCallbackService>();
            }
        }

        public void SubscribeCallback(Action a) {
            lock(CallBacks) {
                CallBacks.Add(a);
            }
        }

        /// <summary>
        /// Takes a snapshot and clears the list before invoking. An action that subscribes another
        /// one (the lock is reentrant) has it run on the next Update. A throwing action is logged
        /// and the rest still run.
        /// </summary>
        protected override void Update() {
            base.Update();
            lock(CallBacks) {
                var pending = CallBacks.ToArray();
                CallBacks.Clear();
                foreach(var c in pending) {
                    try {
                        c.Invoke();
                    } catch(Exception e) {
                        Debug.LogError("Error in callback " + e);
                    }
                }
            }
        }
    }
}

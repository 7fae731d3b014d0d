/*
 * Singleton proxy that reports itself loaded as soon as Load is called, and hands library setup
 * for a course to RCFProxy along with the done callback.
 */
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using UnityEngine;
using System;

namespace TORLAVAN.RCF {
    public class LibraryLoadProxy : AbstractLoadableProxy {
        int courseCount;

        public static LibraryLoadProxy instance {
            get {
                return GetOrCreateProxy<LibraryLoadProxy>();
            }
        }
        public override void Load() {
            DispatchLoaded();
        }

        public void SetupLibrary(CourseVO course, Action<bool> done) {
            Debug.Log("Load library: " + course.Series);
            RCFProxy.instance.LoadLibrary(course, done);
        }
    }
}

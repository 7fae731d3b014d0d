/*
 * Loads one asset bundle asynchronously from a file path and tracks its dependency loaders.
 * Because it implements IEnumerator, a coroutine can yield it until Complete. Start begins the
 * load once, and Update must be polled to reach Complete, which happens only after the request and
 * every dependency are complete. Equality and hashing use the URL, so AddDependency ignores a
 * second loader for the same bundle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


namespace TORLAVAN.Model.Services
{
    public class AssetBundleLoader : IEnumerator
    {
        public bool Complete { get; private set; }

        /// <summary>
        /// True only after completion with no error; a failed dependency also sets an error here.
        /// </summary>
        public bool Success
        {
            get { return Complete && string.IsNullOrEmpty(error); }
        }

        public bool Started { get; private set; }

        public string error { get; private set; }

        public string assetBundleName { get; private set; }

        public string assetBundleURL { get; private set; }

        public AssetBundle assetBundle { get; private set; }

        /// <summary>
        /// Averages this loader's progress with each dependency's, e.g. own 0.5 with dependencies
        /// at 1 and 0 gives 1.5 / 3 = 0.5. A completed loader counts as 1.
        /// </summary>
        public float progress
        {
            get
            {
                float prog = 0;

                if (Complete)
                {
                    prog = 1f;
                }
                else if (!Started || _request == null)
                {
                    prog = 0;
                }
                else
                {
                    prog = _request.progress;
                }

                for (int i = 0; i < _dependencies.Count; i++)
                {
                    prog += _dependencies[i].progress;
                }

                return prog / (1 + _dependencies.Count);
            }
        }

        private AssetBundleCreateRequest _request;

        private List<AssetBundleLoader> _dependencies;

        public AssetBundleLoader(string assetBundleName)
        {
            this.Complete = false;
            this.Started = false;
            this._dependencies = new List<AssetBundleLoader>();
            this.assetBundleName = assetBundleName;
            // The name is appended directly to baseURL with no separator inserted.
            this.assetBundleURL = AssetBundleService.baseURL + assetBundleName;
        }

        /// <summary>
        /// Wraps a bundle that is already loaded, so Start returns at once and MoveNext is false.
        /// </summary>
        public AssetBundleLoader(string assetBundleName, AssetBundle assetBundle)
        {
            this.Complete = true;
            this.Started = true;
            this.error = null;
            this._dependencies = new List<AssetBundleLoader>();
            this.assetBundleName = assetBundleName;
            this.assetBundleURL = AssetBundleService.baseURL + assetBundleName;
            this.assetBundle = assetBundle;
        }

        /// <summary>
        /// Repeated calls do nothing. A locked file is only logged, and the load is still
        /// attempted.
        /// </summary>
        public void Start(bool forceDownload)
        {
            if (Started)
            {
                return;
            }

            if (FileSystemProxy.instance.IsFileLocked(assetBundleURL))
            {
                Debug.LogError("File is locked: " + assetBundleURL);
            }

            // always instantiate an Asset Bundle request
            _request = AssetBundle.LoadFromFileAsync(assetBundleURL);
            // turn on the Started flag
            Started = true;
        }

        public override int GetHashCode()
        {
            return assetBundleURL.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is AssetBundleLoader && (obj as AssetBundleLoader).assetBundleURL == assetBundleURL;
        }

        public void AddDependency(AssetBundleLoader loader)
        {
            if (!_dependencies.Contains(loader))
            {
                _dependencies.Add(loader);
            }
        }

        /// <summary>
        /// Returns true while waiting, including before Start, and false once complete. It neither
        /// starts nor updates dependencies, so their Complete flags must change through their own
        /// calls.
        /// </summary>
        public bool Update()
        {
            if (!Started)
            {
                return true;
            }

            if (_request == null)
            {
                return false;
            }

            if (_request.isDone)
            {
                bool completed = true;

                if (_dependencies.Count > 0)
                {
                    for (int i = 0; i < _dependencies.Count; i++)
                    {
                        if (!_dependencies[i].Complete)
                        {
                            completed = false;
                            break;
                        }
                    }
                }

                if (completed)
                {
                    assetBundle = _request.assetBundle;

                    if (assetBundle == null)
                    {
                        error = "Failed to load asset bundle: " + assetBundleURL;
                    }

                    for (int i = 0; i < _dependencies.Count; i++) 
                    {
                        // A dependency failure replaces any earlier error message.
                        if (!_dependencies[i].Success) 
                        {
                            error = "Failed to load all dependencies";
                        }
                    }

                    // Releasing the request makes later Update calls return false at the null
                    // check.
                    _request = null;

                    Complete = true;

                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Disposes dependencies recursively. Afterwards the loader must not be used, because
        /// progress, Update and AddDependency read the nulled list.
        /// </summary>
        public void Dispose()
        {
            if (_dependencies != null) 
            {
                for (int i = 0; i < _dependencies.Count; i++) 
                {
                    _dependencies[i].Dispose();
                }
            }
            assetBundle = null;
            _request = null;
            _dependencies = null;
        }

        public object Current
        {
            // A null Current makes a coroutine wait one frame between MoveNext calls.
            get { return null; }
        }

        public bool MoveNext()
        {
            // Reflects Complete only and does not call Update, so something else must keep polling
            // Update or a yielded loader never finishes.
            return !Complete;
        }

        public void Reset()
        {

        }
    }
}

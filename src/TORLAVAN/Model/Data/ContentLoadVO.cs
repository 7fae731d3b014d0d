using System;

namespace TORLAVAN.Model.Data
{
    /// <summary>
    /// What to load, where to show it and how. Passed to the view that performs the load.
    /// </summary>
    public class ContentLoadVO
    {
        public readonly IContentGroup data;
        public readonly RCF.ViewMode viewMode;
        public readonly object viewData;
        public readonly Type targetLocation;
        public readonly LoadingMode mode;
        public readonly bool transitionOut;
        /// <summary>A function that any view loading the content can populate to allow for the content to be aborted from loading.  Will be null until the content promise has been resolved.</summary>
        public Action AbortLoading { get; private set; }
        public readonly LoadingUI preExistingProgress;

        public ContentLoadVO(IContentGroup data, Type targetLocation, object viewData = null, LoadingMode mode = LoadingMode.Standard, bool transitionOut = true, LoadingUI preExistingProgress = null, RCF.ViewMode viewMode = RCF.ViewMode.Standard)
        {
            this.data = data;
            this.targetLocation = targetLocation;
            // When no view data is given, the content group itself is passed to the view.
            this.viewData = viewData == null ? data : viewData;
            this.mode = mode;
            this.transitionOut = transitionOut;
            this.preExistingProgress = preExistingProgress;
            this.viewMode = viewMode;
        }

    }
}

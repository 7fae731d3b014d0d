/*
 * Load request for content that belongs to one activity set: it adds the activity to the base
 * content load data. The constructor always passes null for preExistingProgress and keeps the base
 * default for transitionOut.
 */
using TORLAVAN.Model.Data.Content;

namespace TORLAVAN.Model.Data
{
    public sealed class ActivityContentLoadVO : ContentLoadVO
    {
        public readonly ActivitySetVO activity;

        public ActivityContentLoadVO(ActivitySetVO activity, IContentGroup data, System.Type targetLocation, object viewData = null, LoadingMode mode = LoadingMode.Standard, RCF.ViewMode viewMode = RCF.ViewMode.Standard)
            : base(data, targetLocation, viewData, mode, preExistingProgress:null, viewMode: viewMode)
        {
            this.activity = activity;
        }
        
    }
}

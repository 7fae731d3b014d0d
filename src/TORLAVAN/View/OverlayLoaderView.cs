/*
 * A loading overlay with no transitions: showing and hiding finish at once.
 */
namespace TORLAVAN.View
{
    public class OverlayLoaderView : AbstractTORLAVANView
    {
        /// <summary>
        /// An empty override, so no creation work from the base class runs.
        /// </summary>
        protected override void OnCreate()
        {
        }

        protected override void OnShowStart(object data)
        {
            OnShowComplete();
        }

        protected override void OnHideStart()
        {
            OnHideComplete();
        }
    }
}

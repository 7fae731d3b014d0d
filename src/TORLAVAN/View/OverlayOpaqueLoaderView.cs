/*
 * An opaque loading overlay whose show and hide complete immediately, without animation.
 */
namespace TORLAVAN.View
{
    public class OverlayOpaqueLoaderView : AbstractTORLAVANView
    {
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

/*
 * Adds an OnViewUpdate hook that Unity's per-frame Update calls only while the view is Active.
 */
using UView;

namespace TORLAVAN.View
{
    public abstract class AbstractTORLAVANView : AbstractView
    {
        protected virtual void Update()
        {
            if(state == ViewState.Active)
            {
                OnViewUpdate();
            }
        }
        protected virtual void OnViewUpdate() { }
    }
}

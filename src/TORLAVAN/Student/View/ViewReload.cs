/*
 * When shown with a TransitionVO, it passes that object's location and data on to ChangeLocation;
 * any other data is ignored.
 */
using TORLAVAN.View;
using TORLAVAN.Model.Data;

namespace TORLAVAN.Student.View
{
    public class ViewReload : AbstractTORLAVANView
    {
        protected override void OnShowStart(object data)
        {
            base.OnShowStart(data);

            if (data != null && data is TransitionVO)
            {
                var transitionVO = data as TransitionVO;
                ChangeLocation(transitionVO.location, transitionVO.data);
            }
        }
    }
}

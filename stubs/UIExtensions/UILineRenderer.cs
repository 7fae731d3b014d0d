// Stand-in for Unity UI Extensions' UILineRenderer: nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MaskableGraphic
    {
        public void SetPoints(List<Vector2> points) { }
    }
}

// Stand-in for Unity UI Extensions' UILineRenderer: keeps the points it is given; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MaskableGraphic
    {
        public Vector2[] Points { get; set; } = new Vector2[0];

        public void SetPoints(List<Vector2> points)
        {
            Points = points.ToArray();
        }
    }
}

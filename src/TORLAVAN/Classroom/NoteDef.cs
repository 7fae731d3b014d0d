using TORLAVAN.Content;
using TORLAVAN.Global;
namespace TORLAVAN.Classroom
{
    /// <summary>
    /// Class defintion for note component
    /// </summary>
    public class NoteDef : AbstractClassroomDef
    {
    }
}

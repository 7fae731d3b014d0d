using TORLAVAN.Content;
using TORLAVAN.Global;
namespace TORLAVAN.Classroom
{
    /// <summary>
    /// Class defintion for task cards component
    /// </summary>
    public class TaskCardsDef : AbstractClassroomDef
    {
    }
}

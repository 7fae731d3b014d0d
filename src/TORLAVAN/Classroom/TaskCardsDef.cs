using TORLAVAN.Content;
namespace TORLAVAN.Classroom
{
    /// <summary>
    /// Class defintion for task cards component
    /// </summary>
    public class TaskCardsDef : AbstractClassroomDef
    {
    }
}

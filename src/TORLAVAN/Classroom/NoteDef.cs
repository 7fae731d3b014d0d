using TORLAVAN.Content;
namespace TORLAVAN.Classroom
{
    /// <summary>
    /// Class defintion for note component
    /// </summary>
    public class NoteDef : AbstractClassroomDef
    {
    }
}

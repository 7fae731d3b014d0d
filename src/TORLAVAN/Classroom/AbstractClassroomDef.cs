using TORLAVAN.Content;
namespace TORLAVAN.Classroom
{
    /// <summary>
    /// Class defintion for student classroom activities
    /// </summary>
    public abstract class AbstractClassroomDef : AbstractActivityDef
    {
    }
}

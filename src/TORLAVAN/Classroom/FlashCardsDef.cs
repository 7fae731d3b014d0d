using TORLAVAN.Content;
namespace TORLAVAN.Classroom
{
    /// <summary>
    /// Class defintion for flash card component
    /// </summary>
    public class FlashCardsDef : AbstractClassroomDef
    {
    }
}

using TORLAVAN.Content;
using TORLAVAN.Global;
namespace TORLAVAN.Classroom
{
    /// <summary>
    /// Class defintion for flash card component
    /// </summary>
    public class FlashCardsDef : AbstractClassroomDef
    {
    }
}

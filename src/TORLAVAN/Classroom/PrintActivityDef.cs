/*
 * Marks print activities as a kind of classroom activity definition.
 */
namespace TORLAVAN.Classroom
{
    public class PrintActivityDef : AbstractClassroomDef
    {
    }
}

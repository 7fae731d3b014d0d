/// <summary>
/// For assistance with setting up tracking user click on/off drawing surface for when annotation seleciton tools are enabled
/// </summary>
public class TeacherClickSurface : TeacherBrushSurface
{

}

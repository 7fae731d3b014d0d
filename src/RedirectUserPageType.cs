/// <summary>
/// The page of the ACE web portal a teacher is redirected to; its name is sent as the "page" parameter.
/// </summary>
public enum RedirectUserPageType
{
    AddClass,
    AddCourse,
    ClassDetail,
    Layout,
    ProgressTracker
}

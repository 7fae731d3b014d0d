/// <summary>
/// A teacher drawing tool; TeacherToolset keeps one active at a time.
/// </summary>
public interface ITeacherTool
{
    void Open();

    /// <summary>
    /// Called every frame while the tool is active.
    /// </summary>
    void Update();

    /// <summary>
    /// Called when the active tool is picked again.
    /// </summary>
    void Reactivate();

    void Close();
}

/// <summary> A generic class to wrap function results by value </summary>
public class Result<T>
{
    /// <summary> Gets/sets result value </summary>
    public T Value { get; set; }
}

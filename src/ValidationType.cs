/// <summary>
/// Kind of one validator output line.
/// </summary>
public enum ValidationType
{
    Error, Warning, Message, Success
}

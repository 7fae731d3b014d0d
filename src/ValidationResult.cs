/// <summary>
/// Holds one line of validation output: a message, an optional extra detail and a severity that
/// defaults to Error. The exception overload stores the exception's full ToString text, including
/// the stack trace, as the detail.
/// </summary>
public class ValidationResult
{
    public readonly string Message;
    public readonly string AdditionalInfo;
    public readonly ValidationType Type;
    public ValidationResult(string message, string additionalInfo = "", ValidationType type = ValidationType.Error)
    {
        Message = message;
        AdditionalInfo = additionalInfo;
        Type = type;
    }

    public ValidationResult(string message, System.Exception exception, ValidationType type = ValidationType.Error)
    {
        Message = message;
        AdditionalInfo = exception.ToString();
        Type = type;
    }
}

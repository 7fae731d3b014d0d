/*
 * Holds a request and its answer in a form that can be written to JSON and read back from it.
 * GetSerialised builds the JSON object and the JObject constructor reads it back. The answer bytes
 * travel separately through GetSerialisedBytes.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TORLAVAN.Model.Data;

public class CallbackData
{
    public BackendRequest.Method Method;
    public string RequestPath { get; private set; }
    public string RequestBasePath { get; private set; }
    public string RequestFields { get; private set; }
    public string RequestType { get; private set; }
    public string RequestAceFields { get; private set; }
    public string AnswerText { get; private set; }
    public byte[] AnswerBytes { get; private set; }

    public string BasePath { get; set; }

    public CallbackData(JObject json, byte[] answerBytes)
    {
        // Every key read here must be present: SelectToken returns null for a missing key, and the
        // ToString that follows then throws. Method is matched by enum name.
        Method = (BackendRequest.Method)System.Enum.Parse(typeof(BackendRequest.Method), json.SelectToken("Method").ToString());
        RequestPath = json.SelectToken("RequestPath").ToString();
        RequestBasePath = json.SelectToken("RequestBasePath").ToString();
        RequestFields = json.SelectToken("RequestFields").ToString();
        RequestType = json.SelectToken("RequestType").ToString();
        RequestAceFields = json.SelectToken("RequestAceFields").ToString();
        AnswerText = json.SelectToken("AnswerText").ToString();
        AnswerBytes = answerBytes;
    }

    public CallbackData(BackendRequest.Method action, string requestPath, string requestFields, string answerText, byte[] answerBytes, string requestType, string requestAceFields, string requestBasePath)
    {
        Method = action;
        RequestPath = requestPath;
        RequestFields = requestFields;
        RequestAceFields = requestAceFields;
        RequestBasePath = requestBasePath;
        AnswerText = answerText;
        AnswerBytes = answerBytes;
        RequestType = requestType;
    }

    public virtual JObject GetSerialised(string extraParams = "")
    {
        // The trailing comma lets the extra members sit before Method inside the same object.
        if (!string.IsNullOrEmpty(extraParams))
            extraParams += ",";

        string answerTextParsing = AnswerText;
        // An empty answer is written as an empty JSON string so the object stays parseable.
        if (string.IsNullOrEmpty(answerTextParsing))
            answerTextParsing = "\"\"";

        // The replacement is stored in the property itself, so after the first call the value is
        // "{}" rather than empty.
        if (string.IsNullOrEmpty(RequestAceFields))
            RequestAceFields = "{}";
        // RequestFields, RequestAceFields and AnswerText are inserted as raw JSON and must already
        // be valid JSON. The other values are placed between quotes without escaping, so a quote
        // inside them makes JObject.Parse throw.
        return JObject.Parse("{ " + extraParams + "\"Method\": \"" + Method.ToString() + "\", " +
            "\"RequestPath\": \"" + RequestPath + "\", " +
            "\"RequestBasePath\": \"" + RequestBasePath + "\", " +
            "\"RequestFields\": " + RequestFields + ", " +
            "\"RequestType\": \"" + RequestType + "\", " +
            "\"RequestAceFields\": " + RequestAceFields + ", " +
            "\"AnswerText\": " + answerTextParsing + "}");
    }

    public virtual byte[] GetSerialisedBytes()
    {
        // Never returns null: a missing answer becomes an empty array.
        return AnswerBytes ?? new byte[0];
    }
}

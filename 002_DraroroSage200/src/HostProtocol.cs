/// <summary>
/// Holds the string message kinds exchanged with the browser host and converts HostMessage to and
/// from JSON through one shared DataContractJsonSerializer. Serialize writes a message to a memory
/// stream and decodes the bytes as UTF-8; Deserialize reverses that.
/// </summary>
internal static class HostProtocol
{
    public const string Hwnd = "hwnd";
    public const string Page = "page";
    public const string Navigating = "navigating";
    public const string StartFailed = "startFailed";
    public const string ProcessFailed = "processFailed";
    public const string EvalResult = "evalResult";
    public const string Open = "open";
    public const string Post = "post";
    public const string Focus = "focus";
    public const string Eval = "eval";
    public const string Shot = "shot";
    public const string CloseView = "closeView";
    public const string Quit = "quit";

    private static readonly System.Runtime.Serialization.Json.DataContractJsonSerializer serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(Draroro.Sage200.Assistant.HostMessage));

    public static string Serialize(Draroro.Sage200.Assistant.HostMessage message)
    {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
            serializer.WriteObject(stream, message);
            return System.Text.Encoding.UTF8.GetString(stream.ToArray());
        }
    }

    /// <summary>
    /// Returns null for null or empty input, for JSON that raises SerializationException, or for an
    /// object that is not a HostMessage, so callers need one null check. Other exception types
    /// still propagate.
    /// </summary>
    public static Draroro.Sage200.Assistant.HostMessage Deserialize(string json)
    {
        if (string.IsNullOrEmpty(json))
        {
            return null;
        }
        try
        {
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(json)))
            {
                return serializer.ReadObject(stream) as Draroro.Sage200.Assistant.HostMessage;
            }
        }
        catch (System.Runtime.Serialization.SerializationException)
        {
            return null;
        }
    }
}

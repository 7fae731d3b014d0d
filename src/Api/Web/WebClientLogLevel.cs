namespace Api.Web
{
    /// <summary>
    /// How much a WebClient logs about its requests.
    /// </summary>
    public enum WebClientLogLevel
    {
        None,
        Full
    }
}

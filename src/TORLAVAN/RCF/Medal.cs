namespace TORLAVAN.RCF
{
    /// <summary>
    /// Medal of an activity set. None, Bronze, Silver and Gold run in ascending order, because the next medal is the next value.
    /// </summary>
    public enum Medal
    {
        None, Bronze, Silver, Gold, Blue, Green
    }
}

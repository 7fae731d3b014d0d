namespace TORLAVAN.RCF
{
    /// <summary>
    /// Platform that a content package is built for.
    /// </summary>
    public enum PlatformType
    {
        Desktop, Mobile
    }
}

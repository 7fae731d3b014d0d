namespace TORLAVAN.RCF
{
    /// <summary>
    /// Pass result of an attempt; Replay when the set had already been passed before.
    /// </summary>
    public enum PassedState
    {
        Passed, Failed, ReplayPassed, ReplayFailed
    }
}

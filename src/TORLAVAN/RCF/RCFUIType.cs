namespace TORLAVAN.RCF
{
    /// <summary>
    /// Action buttons of the activity HUD.
    /// </summary>
    public enum RCFUIType
    {
        Back, Next, Done, CheckAnswers, OneByOne, All, Replay, TryAgain, Pause
    }
}

namespace TORLAVAN.RCF
{
    /// <summary>
    /// Whether an attempt raised the highscore.
    /// </summary>
    public enum HighScoreState
    {
        Higher, Lower
    }
}

namespace TORLAVAN.RCF
{
    /// <summary>
    /// Medal gained by an attempt, if any.
    /// </summary>
    public enum MedalState
    {
        None, GainedBronze, GainedSilver, GainedGold, GainedBlue, GainedGreen
    }
}

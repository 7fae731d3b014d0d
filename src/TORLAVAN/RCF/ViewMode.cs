namespace TORLAVAN.RCF
{
    /// <summary>
    /// How an activity set is played: normally, as a read-only review of submitted answers, or as a re-attempt.
    /// </summary>
    public enum ViewMode
    {
        Standard, StudentReview, Reattempt
    }
}

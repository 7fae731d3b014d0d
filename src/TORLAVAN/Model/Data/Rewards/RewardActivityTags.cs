namespace TORLAVAN.Model.Data.Rewards
{
    /// <summary>
    /// Reward tag a badge counter stands for; set on the counter, not read by the code.
    /// </summary>
    public enum RewardActivityTags
    {
    }
}

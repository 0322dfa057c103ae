/// <summary>
/// Names the two ratings that key PPlayer.resources: PvP and TD.
/// </summary>
public enum ResourceType
{
    RatingPvP,
    RatingTD
}

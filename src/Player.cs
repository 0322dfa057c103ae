/// <summary>
/// Holds the scenariosUnlock key under which PvP's unlock time is stored.
/// </summary>
public class Player
{
    public const string pvpStamp = "pvp";
}

public class PvpInfo
{
    public string udid;

    // The server answers one player as that player's id.
    public static PvpInfo parse(string text)
    {
        PvpInfo info = new PvpInfo();
        info.udid = text;
        return info;
    }
}

using System;

public class Production
{
    // Now, in Unix seconds.
    public static double currentTimestamp
    {
        get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000d; }
    }
}

/*
 * Carries a JSON-loaded version string and the fixed client version that LoginLoader compares it
 * with.
 */
using System;

[Serializable]
public class GameVersion
{
    public string version;

    public static string ClientVersion
    {
        get { return "2022_06_18"; }
    }

    public override string ToString()
    {
        return "version : " + version;
    }
}

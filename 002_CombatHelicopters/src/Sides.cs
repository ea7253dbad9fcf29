/*
 * Maps side indices to the codes in All and back again; an out-of-range index gives null.
 */
using Beebyte.Obfuscator;

[Skip]
public static class Sides
{
    public static readonly string[] All = new string[]
    {
        "RU",
        "US"
    };

    public static string IntToString(int id)
    {
        if (id >= 0 && id < All.N())
        {
            return All[id];
        }
        return null;
    }

    public static int StringToInt(string name)
    {
        // Array.IndexOf returns -1 for an unknown or null name.
        return System.Array.IndexOf(All, name);
    }
}

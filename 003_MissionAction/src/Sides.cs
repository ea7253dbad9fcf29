/*
 * Maps side indices to the codes in All, so 0 gives "RU" and 1 gives "US". IntToString returns
 * null for indices out of range, and StringToInt returns -1 for unknown names.
 */
using Beebyte.Obfuscator;

[Skip]
public static class Sides
{
    public static readonly string[] All = new string[] { "RU", "US" };

    public static string IntToString(int id)
    {
        if (0 <= id && id < All.N())
        {
            return All[id];
        }
        return null;
    }

    public static int StringToInt(string name)
    {
        int id = System.Array.IndexOf(All, name);
        return id;
    }
}

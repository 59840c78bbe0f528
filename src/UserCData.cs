/*
 * Produces the tag text that UserDData concatenates: GH builds named opening or closing tags, and
 * GI gives character codes for three single-character tag names.
 */
using UnityEngine;

public class UserCData  {

	public  UserCData() {
        
	}
    /// <summary>
    /// Numbers 1 to 8 pick a name from the .NET RSAKeyValue element set, and end adds the slash, so
    /// GH(2, true) gives "&lt;/Modulus&gt;". Any other number leaves value empty and yields
    /// "&lt;&gt;".
    /// </summary>
    public static string GH(int number, bool end = false)
    {
        string prefix = "<";
        if (end)
        {
            prefix = prefix + "/";
        }
        string value = "";
        switch (number)
        {
            case 1:
                value = "RSAKeyValue";
                break;
            case 2:
                value = "Modulus";
                break;
            case 3:
                value = "Exponent";
                break;
            case 4:
                value = "P";
                break;
            case 5:
                value = "Q";
                break;
            case 6:
                value = "DP";
                break;
            case 7:
                value = "DQ";
                break;
            case 8:
                value = "InverseQ";
                break;
        }
        prefix = prefix + value + ">";
        return prefix;
	}

    /// <summary>
    /// Callers cast the result to char; any number other than 1 to 3 returns 0.
    /// </summary>
    public static int GI(int number)
    {
        switch (number)
        {
            case 1:
                return 80;
            case 2:
                return 81;
            case 3:
                return 68;
        }
        return 0;
    }
}

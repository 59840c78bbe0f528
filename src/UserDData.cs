/*
 * Assembles two RSA keys as XML strings in the .NET RSAKeyValue layout by concatenating parts from
 * UserAData, UserBData and UserCData. GP11 and GP21 hold only modulus and exponent, the public
 * half. GP12 and GP22 add the private-key elements for the first and second key.
 */
using UnityEngine;

public class UserDData : MonoBehaviour {

	public  UserDData() {
        
	}

    public static string GP11()
    {
        return UserCData.GH(1) + UserCData.GH(2) + UserBData.cloathPieceA + UserCData.GH(2, true) + UserCData.GH(3) + UserAData.shirtPieceA + UserCData.GH(3, true) + UserCData.GH(1, true);
    }
    /// <summary>
    /// Element order is modulus, exponent, the GI(1) and GI(2) single-character elements, DP, DQ,
    /// InverseQ, then the GI(3) element. Each value sits directly between its opening and closing
    /// tags with no separators.
    /// </summary>
    public static string GP12()
    {
        return UserCData.GH(1) + UserCData.GH(2) + UserBData.cloathPieceA + UserCData.GH(2, true) + UserCData.GH(3) + UserAData.shirtPieceA + UserCData.GH(3, true) + "<" + (char)UserCData.GI(1) + ">" + UserBData.cloathPiece1 + "</" + (char)UserCData.GI(1) + "><" + (char)UserCData.GI(2) + ">" + UserAData.shirtPiece1 + "</" + (char)UserCData.GI(2) + ">" + UserCData.GH(6) + UserBData.cloathPiece3 + UserCData.GH(6, true) + UserCData.GH(7) + UserBData.cloathPiece4 + UserCData.GH(7, true) + UserCData.GH(8) + UserAData.GetShirtB() + UserCData.GH(8, true) + "<" + (char)UserCData.GI(3) + ">" + UserBData.GetShirtA() + "</" + (char)UserCData.GI(3) + ">" + UserCData.GH(1, true);
    }

    public static string GP21()
    {
        return UserCData.GH(1) + UserCData.GH(2) + UserBData.skirtPieceA + UserCData.GH(2, true) + UserCData.GH(3) + UserAData.pantPieceA + UserCData.GH(3, true) + UserCData.GH(1, true);
    }
    /// <summary>
    /// This mirrors GP12 with skirt and pant parts in the same positions, so any change to element
    /// order in one builder must be repeated in the other.
    /// </summary>
    public static string GP22()
    {
        return UserCData.GH(1) + UserCData.GH(2) + UserBData.skirtPieceA + UserCData.GH(2, true) + UserCData.GH(3) + UserAData.pantPieceA + UserCData.GH(3, true) + "<" + (char)UserCData.GI(1) + ">" + UserBData.skirtPiece1 + "</" + (char)UserCData.GI(1) + "><" + (char)UserCData.GI(2) + ">" + UserAData.pantPiece1 + "</" + (char)UserCData.GI(2) + ">" + UserCData.GH(6) + UserBData.skirtPiece3 + UserCData.GH(6, true) + UserCData.GH(7) + UserBData.skirtPiece4 + UserCData.GH(7, true) + UserCData.GH(8) + UserAData.GetPantB() + UserCData.GH(8, true) + "<" + (char)UserCData.GI(3) + ">" + UserBData.GetPantA() + "</" + (char)UserCData.GI(3) + ">" + UserCData.GH(1, true);
    }
}

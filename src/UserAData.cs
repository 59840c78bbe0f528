/*
 * Holds static string parts that UserDData splices into key XML: shirt parts go into the first key
 * and pant parts into the second.
 */
using UnityEngine;

public class UserAData  {

	public  UserAData() {
        
	}
    public static string GetShirtB()
    {
        return "KEY1_INVERSEQ_PLACEHOLDER";
    }
    
    public static string GetPantB()
    {
        return "KEY2_INVERSEQ_PLACEHOLDER";
    }
    /// <summary>
    /// Both PieceA values fill the Exponent element.
    /// </summary>
    public static string shirtPieceA = "EQ=="; 
    public static string shirtPiece1 = "KEY1_Q_PLACEHOLDER"; 
    public static string pantPieceA = "EQ=="; 
    public static string pantPiece1 = "KEY2_Q_PLACEHOLDER"; 
}

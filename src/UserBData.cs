/*
 * Supplies further static parts for the same two keys: cloath parts and GetShirtA feed the first,
 * skirt parts and GetPantA the second.
 */
using UnityEngine;

public class UserBData  {

	public  UserBData() {
        
	}
    /// <summary>
    /// GP12 places this value in the element whose one-character tag comes from GI(3).
    /// </summary>
    public static string GetShirtA()
    {
        return "KEY1_D_PLACEHOLDER";
    }

    public static string GetPantA()
    {
        return "KEY2_D_PLACEHOLDER";
    }
    /// <summary>
    /// Every builder of the first key places this in the Modulus element.
    /// </summary>
    public static string cloathPieceA = "qITemPQpK1FTbUFMc/ikxZV4s7tPJuuc/h762oknjDN3H2a0uej8ATPWfN9RZAdfGfX6N91UpNOp8Mm+9qVIvWOtbLjTTpslbAF1znoEUtXxVs9XRWZAsOMm4wZ0mER4CoTjyFZfH/kyzyORZPIKL9ySjH/PdOW1YQFne9AxMdE="; 
    /// <summary>
    /// In GP12, piece1 fills the tag from GI(1), piece3 fills DP and piece4 fills DQ.
    /// </summary>
    public static string cloathPiece1 = "KEY1_P_PLACEHOLDER"; 
    public static string cloathPiece3 = "KEY1_DP_PLACEHOLDER"; 
    public static string cloathPiece4 = "KEY1_DQ_PLACEHOLDER"; 
    public static string skirtPieceA = "m2LGe39V/FlzzAV2FcWAs6SHlUnlFTd5DjaKxp0DGfurzXgkDoJIc7yIDkV/El6W02NdN1Tz36Aptnuh4p9s8c24v1XwNAuansCRu9M9vlqJFX6vC5fdF2MSbQbRq8I5vlVE2JWhQDzuiXtMqzqHb/gQHOsSADC8Tt9ZKyZvm+E="; 
    public static string skirtPiece1 = "KEY2_P_PLACEHOLDER"; 
    public static string skirtPiece3 = "KEY2_DP_PLACEHOLDER"; 
    public static string skirtPiece4 = "KEY2_DQ_PLACEHOLDER"; 
}

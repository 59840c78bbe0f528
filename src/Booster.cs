/*
 * Turns a string into a BoosterType by enum name, returning None whenever parsing throws.
 */
using System;

public class Booster
{
	public static BoosterType GetType(string type)
	{
		BoosterType _type = BoosterType.None;

		try
		{	
			_type = (BoosterType)Enum.Parse(typeof(BoosterType), type);
		}
		catch(Exception)
		{
		}

		return _type;
	}
}

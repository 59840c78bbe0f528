using Haptics;

/// <summary>
/// Short vibrations on hits and breaks, played on the device's haptic engine when it has one.
/// </summary>
public static class HapticFeedback
{
	public enum ImpactType
	{
		Light,
		Medium,
		Heavy
	}

	private static bool _isSupported;

	/// <summary>
	/// Asks the device once whether it can play haptics; until then Impact only vibrates.
	/// </summary>
	public static void Init()
	{
		_isSupported = HapticDevice.isSupported;
	}

	/// <summary>
	/// Plays the impact; on a device without haptics it vibrates instead, unless vibrateIfUnsupported
	/// is off.
	/// </summary>
	public static void Impact(ImpactType type = ImpactType.Medium, bool vibrateIfUnsupported = true)
	{
		if (!_isSupported)
		{
			if (vibrateIfUnsupported)
			{
				HapticDevice.Vibrate();
			}
			return;
		}

		switch (type)
		{
			case ImpactType.Light:
				HapticDevice.PlayImpact(ImpactStyle.Light);
				break;
			case ImpactType.Medium:
				HapticDevice.PlayImpact(ImpactStyle.Medium);
				break;
			case ImpactType.Heavy:
				HapticDevice.PlayImpact(ImpactStyle.Heavy);
				break;
		}
	}
}

// Stand-in for the phone's haptic (vibration) engine. Plain: it answers that haptics are supported
// and counts the impacts and vibrations it is asked to play; nothing vibrates.
namespace Haptics
{
    public enum ImpactStyle
    {
        Light,
        Medium,
        Heavy
    }

    public static class HapticDevice
    {
        public static bool isSupported
        {
            get { return true; }
        }

        public static ImpactStyle? lastImpact { get; private set; }
        public static int impactCount { get; private set; }

        public static int vibrateCount { get; private set; }

        public static void PlayImpact(ImpactStyle style)
        {
            lastImpact = style;
            impactCount++;
        }

        // A plain vibration, for devices without haptics.
        public static void Vibrate()
        {
            vibrateCount++;
        }
    }
}

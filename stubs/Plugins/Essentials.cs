// Stand-in for the parts of Xamarin.Essentials the app uses (its served build throws for these off
// a device): the platform's name, the screen kept on, and the vibrator, which the stand-in phone
// hooks to print each vibration.
using System;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
	public struct DevicePlatform
	{
		readonly string name;

		public DevicePlatform(string name) { this.name = name; }

		public override string ToString() => name;
	}

	public static class DeviceInfo
	{
		public static DevicePlatform Platform => new DevicePlatform(Device.RuntimePlatform);
	}

	public static class DeviceDisplay
	{
		public static bool KeepScreenOn { get; set; }
	}

	public static class Vibration
	{
		public static Action<TimeSpan> Vibrator { get; set; }

		public static void Vibrate() => Vibrate(TimeSpan.FromMilliseconds(500));

		public static void Vibrate(TimeSpan duration) => Vibrator?.Invoke(duration);
	}
}

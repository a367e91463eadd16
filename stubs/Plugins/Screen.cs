// Stand-in for the Plugin.XamJam.Screen package (not served here): the screen's size, read from
// Xamarin.Forms' Device.Info, which the platform sets.
using Plugin.XamJam.Screen.Abstractions;
using Xamarin.Forms;

namespace Plugin.XamJam.Screen.Abstractions
{
	public struct ScreenSize
	{
		public ScreenSize(double width, double height)
		{
			Width = width;
			Height = height;
		}

		public double Width { get; }
		public double Height { get; }
	}
}

namespace Plugin.XamJam.Screen
{
	public static class CrossScreen
	{
		public static Screen Current { get; } = new Screen();
	}

	public class Screen
	{
		public ScreenSize Size => new ScreenSize(Device.Info.ScaledScreenSize.Width, Device.Info.ScaledScreenSize.Height);
	}
}

// Stand-in for the Plugin.Compass package (not served here): the compass as the app uses it. The
// stand-in phone boots a new one and feeds it headings with SendHeading.
using System;
using Plugin.Compass.Abstractions;

namespace Plugin.Compass.Abstractions
{
	public enum SensorSpeed { Normal }

	public class CompassChangedEventArgs : EventArgs
	{
		public CompassChangedEventArgs(double heading) { Heading = heading; }

		public double Heading { get; }
	}
}

namespace Plugin.Compass
{
	public static class CrossCompass
	{
		public static Compass Current { get; set; } = new Compass();
	}

	public class Compass
	{
		public bool IsStarted { get; private set; }

		public event EventHandler<CompassChangedEventArgs> CompassChanged;

		public void Start(SensorSpeed sensorSpeed) { IsStarted = true; }

		// The device: a new heading reaches the listeners once started.
		public void SendHeading(double heading)
		{
			if (IsStarted)
				CompassChanged?.Invoke(this, new CompassChangedEventArgs(heading));
		}
	}
}

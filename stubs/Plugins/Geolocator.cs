// Stand-in for the Plugin.Geolocator package (not served here): the GPS as the app uses it. The
// stand-in phone boots a new one and feeds it positions with SendPosition.
using System;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
	public class Position
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public double Accuracy { get; set; }
	}

	public class PositionEventArgs : EventArgs
	{
		public PositionEventArgs(Position position) { Position = position; }

		public Position Position { get; }
	}
}

namespace Plugin.Geolocator
{
	public static class CrossGeolocator
	{
		public static Geolocator Current { get; set; } = new Geolocator();
	}

	public class Geolocator
	{
		public double DesiredAccuracy { get; set; }
		public bool IsListening { get; private set; }

		public event EventHandler<PositionEventArgs> PositionChanged;

		public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance)
		{
			IsListening = true;
			return Task.FromResult(true);
		}

		public Task<bool> StopListeningAsync()
		{
			IsListening = false;
			return Task.FromResult(true);
		}

		// The device: a new fix reaches the listeners.
		public void SendPosition(double latitude, double longitude, double accuracy)
		{
			if (IsListening)
				PositionChanged?.Invoke(this, new PositionEventArgs(new Position { Latitude = latitude, Longitude = longitude, Accuracy = accuracy }));
		}
	}
}

// Stand-in for the Xamarin.Forms.GoogleMaps package (not served here): the map view and its
// pins, lines and circles as plain state, with no drawing; the stand-in phone prints that state.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Xamarin.Forms.GoogleMaps
{
	public enum MapType { Street, Satellite }

	public enum PinType { Place }

	public struct Position
	{
		public Position(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public double Latitude { get; }
		public double Longitude { get; }
	}

	public struct Distance
	{
		Distance(double meters) { Meters = meters; }

		public double Meters { get; }

		public static Distance FromMeters(double meters) => new Distance(meters);

		public static Distance FromMiles(double miles) => new Distance(miles * 1609.344);
	}

	public class MapSpan
	{
		MapSpan(Position center, Distance radius)
		{
			Center = center;
			Radius = radius;
		}

		public Position Center { get; }
		public Distance Radius { get; }

		public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);

		public MapSpan WithZoom(double zoomFactor) => new MapSpan(Center, Distance.FromMeters(Radius.Meters / zoomFactor));
	}

	public class BitmapDescriptor
	{
		internal BitmapDescriptor(string bundleName) { BundleName = bundleName; }

		public string BundleName { get; }
	}

	public static class BitmapDescriptorFactory
	{
		/// <summary>
		/// Only the name is kept and no image is loaded, so a missing bundle image goes unnoticed
		/// here, whereas the library's descriptor is turned into a platform image when the pin is
		/// drawn.
		/// </summary>
		public static BitmapDescriptor FromBundle(string bundleName) => new BitmapDescriptor(bundleName);
	}

	public class Pin
	{
		public PinType Type { get; set; }
		public string Label { get; set; }
		public Position Position { get; set; }
		public object Tag { get; set; }
		public BitmapDescriptor Icon { get; set; }
		public Point Anchor { get; set; }
		public int ZIndex { get; set; }
	}

	public class Polyline
	{
		public Color StrokeColor { get; set; }
		public float StrokeWidth { get; set; }
		public object Tag { get; set; }
		public IList<Position> Positions { get; } = new List<Position>();
	}

	public class Circle
	{
		public Position Center { get; set; }
		public Distance Radius { get; set; }
		public Color StrokeColor { get; set; }
		public float StrokeWidth { get; set; }
		public Color FillColor { get; set; }
		public object Tag { get; set; }
	}

	public class UiSettings
	{
		public bool MyLocationButtonEnabled { get; set; }
		public bool MapToolbarEnabled { get; set; }
	}

	public class PinClickedEventArgs : EventArgs
	{
		public PinClickedEventArgs(Pin pin) { Pin = pin; }

		public Pin Pin { get; }
	}

	public class Map : View
	{
		public bool IsShowingUser { get; set; }
		public MapType MapType { get; set; }
		public bool MyLocationEnabled { get; set; }
		public UiSettings UiSettings { get; } = new UiSettings();
		public MapSpan Region { get; private set; }
		public IList<Pin> Pins { get; } = new List<Pin>();
		public IList<Polyline> Polylines { get; } = new List<Polyline>();
		public IList<Circle> Circles { get; } = new List<Circle>();

		public event EventHandler<PinClickedEventArgs> PinClicked;

		/// <summary>
		/// Region is set at once, with no camera move, whereas the library asks the platform map to
		/// move its camera.
		/// </summary>
		public void MoveToRegion(MapSpan mapSpan) { Region = mapSpan; }

		// What the platform's map does when a pin is tapped.
		public void SendPinClicked(Pin pin) { PinClicked?.Invoke(this, new PinClickedEventArgs(pin)); }
	}
}

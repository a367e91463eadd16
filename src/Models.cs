/*
 * Data shapes for the tours API and the app's own map state. RootTours lists the tours, a
 * TourResponse gives one tour's places, and each title or body is a Texts object holding a single
 * sv string. Img, OutputedSfx and OutputedFree hold state the app builds as it runs: a carousel
 * image address, or a Place paired with the circle, player or pin made for it.
 */
using System.Collections.Generic;
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace Shuttle
{
	// The server's JSON, read by Newtonsoft under these names.
	public class Texts
	{
		public string sv { get; set; }
	}

	public class Tour
	{
		public string _id { get; set; }
		public string tourId { get; set; }
		public Texts titles { get; set; }
		public Texts htmlContent { get; set; }
		public string guideImage { get; set; }
		public string guideArea { get; set; }
		/// <summary>
		/// Coordinates arrive as strings, here and in Place, so they must be parsed before they can
		/// place a pin or circle.
		/// </summary>
		public string latitude { get; set; }
		public string longitude { get; set; }
	}

	public class RootTours
	{
		public List<Tour> tours { get; set; }
	}

	public class TourResponse
	{
		public string _id { get; set; }
		public List<Place> places { get; set; }
	}

	public class Place
	{
		public int placeTypeId { get; set; }
		public int numpadId { get; set; }
		public string qrString { get; set; }
		public int ordernumber { get; set; }
		public string latitude { get; set; }
		public string longitude { get; set; }
		public int radius { get; set; }
		public Texts title { get; set; }
		public Texts htmlContent { get; set; }
		public string chosenImageId { get; set; }
		public List<soundsArray> soundsArray { get; set; }
		public List<imagesArray> imagesArray { get; set; }
		public List<moviesArray> moviesArray { get; set; }
	}

	public class soundsArray
	{
		public string _id { get; set; }
	}

	public class imagesArray
	{
		public string _id { get; set; }
	}

	public class moviesArray
	{
		public string _id { get; set; }
	}

	/// <summary>
	/// With no properties, every field of a route is skipped when Newtonsoft reads it, so a
	/// RootExhibitions holds only empty objects whose count matches the routes.
	/// </summary>
	public class Exhibition
	{
	}

	public class RootExhibitions
	{
		public List<Exhibition> routes { get; set; }
	}

	// A carousel item on the point page.
	public class Img
	{
		public string src { get; set; }
	}

	// A sound zone on the map: its place, circle and looping player.
	public class OutputedSfx
	{
		public Place poi { get; set; }
		public Circle circ { get; set; }
		public ISimpleAudioPlayer snd { get; set; }
		public int idSfx { get; set; }
		public Color onCol { get; set; }
		public Color offCol { get; set; }
	}

	// A free point on the map and its pin.
	public class OutputedFree
	{
		public Place poi { get; set; }
		public Pin freePin { get; set; }
	}
}

/*
 * Runs a map-guided walk through the chosen route. Places are sorted by type into route stops,
 * free points and sound zones, then drawn as pins, a route line and circles on a Google map. Each
 * GPS or compass update calls printLoc, which measures the distance to the current stop at
 * routePoints[counter], shows it, turns the arrow, vibrates when the heading points at the stop
 * and calls PoiFound on arrival. The same update starts, fades and pauses zone sounds and opens
 * free points the user walks into. The call order is fixed: the constructor calls fixPoints, which
 * calls setMode and startGps; startGps calls initMap, which calls newTarget.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.GoogleMaps;
using Plugin.Geolocator;
using Plugin.Compass;
using Plugin.Compass.Abstractions;
using Plugin.SimpleAudioPlayer;
using Xamarin.Essentials;



namespace Shuttle
{
	public partial class MapPage : ContentPage
	{
		/// <summary>
		/// Index into routePoints of the stop being sought. newTarget, printLoc and PoiFound all
		/// read this same slot, and routeFinished sets it back to 0.
		/// </summary>
		public int counter;
		public double myLat;
		public double myLng;
		public double myAcc;
		public double myHeading;
		public double targLat;
		public double targLng;
		public Place playingSfx;
		public String globalMode;
		private List<ISimpleAudioPlayer> sfxPlayerList;
		public bool naviOpen;
		public bool listOpen;
		/// <summary>
		/// Holds each route stop's pin at the same index as routePoints, so poiPins[counter] is the
		/// current target's pin.
		/// </summary>
		private Pin[] poiPins;
		private List<Place> routePoints;
		private List<Place> freePoints;
		private List<Place> sfxPoints;
		private List<Place> numpadPoints;
		private List<Place> qrPoints;
		/// <summary>
		/// One entry per sound zone, built in initMap. activeSfxs holds the zones the user is
		/// currently inside, compared by reference in checkSFX.
		/// </summary>
		private List<OutputedSfx> outputedSfxes;
		private List<OutputedSfx> activeSfxs;
		private List<OutputedFree> outputedFrees;
		/// <summary>
		/// Set in fixPoints when there is at least one route stop. Without it, initMap draws no
		/// route and never calls newTarget, and printLoc skips the distance, arrow and arrival
		/// steps.
		/// </summary>
		private bool withRoute;
		/// <summary>
		/// Cleared while a found stop is handled, so arrival fires once per stop rather than on
		/// every update inside its radius.
		/// </summary>
		private bool isSearching;
		public string sndsUrl;
		public string imgsUrl;
		public string movsUrl;
		private double d2r = 0.01746031746031746;
		private double r2d = 57.27272727272727;


		public MapPage()
		{
			InitializeComponent();
			pauseVibs = 0;
			if (MyGlobals.isAndroid)
            {
				grBtn.Margin = new Thickness(0, 0, 0, 20);
				btnKarta.Margin = new Thickness(18, -30, 0, 24);
				btnKarta.FontSize = 16;
                btnKarta.HeightRequest = 40;
				btnLista.Margin = new Thickness(0, -30, 18, 24);
				btnLista.FontSize = 16;
                btnLista.HeightRequest = 40;
				btn_navi.Margin = new Thickness(0, 0, 0, 140);
			}
			On<iOS>().SetUseSafeArea(true);

			Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);


			playingSfx = null;
			withRoute = false;
			isSearching = true;
			routePoints = new List<Place>();
			freePoints = new List<Place>();
			sfxPoints = new List<Place>();
			numpadPoints = new List<Place>();
			qrPoints = new List<Place>();
			outputedSfxes = new List<OutputedSfx>();
			activeSfxs = new List<OutputedSfx>();
			outputedFrees = new List<OutputedFree>();

			stLista.IsVisible = false;
			listOpen = false;

			naviPage.IsVisible = false;
			naviOpen = false;


			counter = 0;

			// The media URLs are set before fixPoints, because fixPoints leads through startGps to
			// initMap, which builds each zone's sound URL from sndsUrl.
			sndsUrl = MyGlobals.mainFileUrl + MyGlobals.choosenRoute._id + "/sounds/";
			imgsUrl = MyGlobals.mainFileUrl + MyGlobals.choosenRoute._id + "/images/";
			movsUrl = MyGlobals.mainFileUrl + MyGlobals.choosenRoute._id + "/movies/";

			// Called last, because it fills the lists created above. When the route has any stop,
			// free point or sound zone, it also starts the map, GPS and compass.
			fixPoints();

		}




		/// <summary>
		/// Sorts the chosen route's places by placeTypeId: types 1 and 4 go to routePoints, 2 to
		/// freePoints and 3 to sfxPoints, and any other type goes to none of them. numpadPoints and
		/// qrPoints are filled regardless of type.
		/// </summary>
		public void fixPoints()
		{
			var aPoints = MyGlobals.choosenRoute.places;

			for (int p = 0; p < aPoints.Count; p++)
			{
                //0 = null -> 1=routepoint
				if (aPoints[p].placeTypeId==0)
                {
					// Rewrites the shared place object itself, so this place counts as a route
					// stop here and in every later check of its type.
					aPoints[p].placeTypeId = 1;
                }

				if (aPoints[p].placeTypeId == 2)
				{
					freePoints.Add(aPoints[p]);
				}
				else if (aPoints[p].placeTypeId == 1)
				{
					routePoints.Add(aPoints[p]);
				}
                else if (aPoints[p].placeTypeId == 4)
                {
                    routePoints.Add(aPoints[p]);
                }
                else if (aPoints[p].placeTypeId == 3)
				{
					sfxPoints.Add(aPoints[p]);
				}

				if(aPoints[p].numpadId != 0)
                {
					numpadPoints.Add(aPoints[p]);
                }
				if (aPoints[p].qrString !="")
                {
					qrPoints.Add(aPoints[p]);
				}
			}


			// The numpad button is dimmed and disabled when no place has a numpadId. The QR button
			// below is disabled whatever qrPoints holds.
			if (numpadPoints.Count<1)
			{
				btnNumPad.Opacity = 0.4;
				btnNumPad.IsEnabled = false;
			}

			btnQr.Opacity = 0.4;
			btnQr.IsEnabled = false;


			// With no route stop, free point or sound zone, nothing below runs: the map is not
			// centred, and GPS, compass and initMap never start.
			if (routePoints.Count > 0 || freePoints.Count > 0 || sfxPoints.Count > 0)
			{
				double startLat = 0;
				double startLng = 0;

				if (routePoints.Count > 0)
				{
					// Stops are sorted by ordernumber, so index order is walking order. The map
					// starts at the first stop, else the first free point, else the first sound
					// zone. Coordinates are strings parsed with the invariant culture, so a
					// decimal point is expected whatever the device language.
					routePoints = routePoints.OrderBy(x => x.ordernumber).ToList();
					startLat = double.Parse(routePoints[0].latitude, System.Globalization.CultureInfo.InvariantCulture);
					startLng = double.Parse(routePoints[0].longitude, System.Globalization.CultureInfo.InvariantCulture);
					withRoute = true;
				}
				else if (freePoints.Count > 0)
				{
					startLat = double.Parse(freePoints[0].latitude, System.Globalization.CultureInfo.InvariantCulture);
					startLng = double.Parse(freePoints[0].longitude, System.Globalization.CultureInfo.InvariantCulture);
				}
				else if (sfxPoints.Count > 0)
				{

					startLat = double.Parse(sfxPoints[0].latitude, System.Globalization.CultureInfo.InvariantCulture);
					startLng = double.Parse(sfxPoints[0].longitude, System.Globalization.CultureInfo.InvariantCulture);
				}


				MyMap.MyLocationEnabled = true;
				MyMap.UiSettings.MyLocationButtonEnabled = true;
				MyMap.UiSettings.MapToolbarEnabled = true;


				Position centerPos = new Xamarin.Forms.GoogleMaps.Position(startLat, startLng);
				MyMap.MoveToRegion(MapSpan.FromCenterAndRadius(centerPos,
				  Distance.FromMiles(1)).WithZoom(22));

				poiPins = new Pin[routePoints.Count];
				// setMode runs before startGps so the GPS mode images are shown; startGps then
				// builds the map contents through initMap.
				setMode("Gps");
                startGps();
			}
		}


		private int routePointCounter = 1;
        /// <summary>
        /// Stores the mode and swaps the button images so that only the chosen mode's button is
        /// dark, and only "Numpad" shows the numpad panel. A string other than the three known
        /// modes changes only globalMode and hides the second menu.
        /// </summary>
        public void setMode(String mode)
        {
			globalMode = mode;
            if (mode=="Gps")
            {
				btnGps.Image = "GPSKnappBla.png";
				btnQr.Image = "QRKnappVit.png";
				btnNumPad.Image = "numpadKnappVit.png";
				btnMenu.Image = "GPSbla.png";

				numpadPage.IsVisible = false;
			}
			else if (mode == "Qr")
			{
				btnGps.Image = "GPSknappVit.png";
				btnQr.Image = "QRKnappBla.png";
				btnNumPad.Image = "numpadKnappVit.png";
				btnMenu.Image = "QRbla.png";
                
				numpadPage.IsVisible = false;
			}
			else if (mode == "Numpad")
			{
				btnGps.Image = "GPSknappVit.png";
				btnQr.Image = "QRKnappVit.png";
				btnNumPad.Image = "NumpadKnappBla.png";
				btnMenu.Image = "numpadBla.png";

				numpadPage.IsVisible = true;
			}
			
			SecondMenu.IsVisible = false;
		}

		/// <summary>
		/// Draws the route pins and the grey route line, one circle and looping player per sound
		/// zone, and one pin per free point. It then targets the first stop and fills the list
		/// view.
		/// </summary>
		public void initMap()
		{
			lblTitl.Text = MyGlobals.choosenTitle;

			if (withRoute)
            {
				// Recreated so addPin fills a fresh array with one slot per stop.
				poiPins = new Pin[routePoints.Count];

				var polyline2 = new Polyline();
				polyline2.StrokeColor = Color.Gray;
				polyline2.StrokeWidth = 2;
				polyline2.Tag = "POLYLINE";

				for (int p = 0; p < routePoints.Count; p++)
				{
					double myOutputedLat = double.Parse(routePoints[p].latitude, System.Globalization.CultureInfo.InvariantCulture);
					double myOutputedLng = double.Parse(routePoints[p].longitude, System.Globalization.CultureInfo.InvariantCulture);
					addPin(routePoints[p], new Position(myOutputedLat, myOutputedLng), p);
					polyline2.Positions.Add(new Position(myOutputedLat, myOutputedLng));
				}

				// A single stop gets a pin but no line.
				if (routePoints.Count > 1)
				{
					MyMap.Polylines.Add(polyline2);
				}
			}

			for (int s = 0; s < sfxPoints.Count; s++)
			{
				double myOutputedLat = double.Parse(sfxPoints[s].latitude, System.Globalization.CultureInfo.InvariantCulture);
				double myOutputedLng = double.Parse(sfxPoints[s].longitude, System.Globalization.CultureInfo.InvariantCulture);
				int myOutputedRadius = sfxPoints[s].radius;


				Circle circle = new Circle();
				circle.Center = new Position(myOutputedLat, myOutputedLng);
				circle.Radius = Distance.FromMeters(myOutputedRadius);

				circle.StrokeColor = Color.Gray;
				circle.StrokeWidth = 1;
				circle.Tag = "CIRCLE";
				MyMap.Circles.Add(circle);

				// Each zone gets its own player, so several zones can sound at once at separate
				// volumes.
				var player = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
				// loadSfxSound is not awaited, so the circle and entry are added at once and the
				// sound arrives later. A zone whose soundsArray has no first entry throws here;
				// the catch keeps the zone, and its player stays unloaded.
				try
				{
					string burl = this.sndsUrl + sfxPoints[s].soundsArray[0]._id;
					this.loadSfxSound(burl, player);
				}
				catch (Exception e)
				{

				}
				OutputedSfx os = new OutputedSfx();
				os.poi = sfxPoints[s];
				os.circ = circle;
				os.snd = player;
				// idSfx is the zone's index in outputedSfxes.
				os.idSfx = s;
				

				// onCol fills the circle while the user is inside the zone and offCol otherwise;
				// checkSFX switches between them, and each circle starts in offCol.
				Color tCol = ConvertMyColor("#33443399");
				Color fCol = ConvertMyColor("#33443344");
                os.onCol = tCol;
				os.offCol = fCol;
				circle.FillColor = fCol;

				outputedSfxes.Add(os);

			}
			for (int f = 0; f < freePoints.Count; f++)
            {
				double myOutputedLat = double.Parse(freePoints[f].latitude, System.Globalization.CultureInfo.InvariantCulture);
				double myOutputedLng = double.Parse(freePoints[f].longitude, System.Globalization.CultureInfo.InvariantCulture);
				Pin pin = new Pin
				{
					Type = PinType.Place,
					Label = freePoints[f].title.sv,
					Position = new Position(myOutputedLat, myOutputedLng)
				};

				// Free points share one unnumbered icon. checkFrees dims it when the point opens,
				// and freeTheFree restores it.
				pin.Icon = BitmapDescriptorFactory.FromBundle("b_gra.png");
				pin.Anchor = new Point(.5, .5);
				pin.ZIndex = 1;

				if (MyMap != null)
					MyMap.Pins.Add(pin);

				OutputedFree of = new OutputedFree();
				of.poi = freePoints[f];
				of.freePin = pin;
				outputedFrees.Add(of);

			}


			MyMap.PinClicked += MyMap_PinClicked;

			// newTarget reads routePoints[counter], so it is called only when there is at least
			// one stop.
			if (withRoute)
			{
				newTarget();
			}
			setLista();


		}

		public async void loadSfxSound(string myurl, ISimpleAudioPlayer ip_sfx)
		{
			// The download and load run off the UI thread. Loop makes the zone's sound repeat for
			// as long as the user stays inside. A failed download leaves the zone without sound.
			try
			{
				await Task.Run(async () =>
				{
					HttpClient client = new HttpClient();
					Stream stream = await client.GetStreamAsync(myurl);
					ip_sfx.Load(stream);
					ip_sfx.Loop = true;
				});
			}
			catch (Exception)
			{
			}
		}


		/// <summary>
		/// Creates a pin for a route stop and stores it in poiPins[i]. Type 4 stops get the via
		/// icon and no tag. Other stops get a numbered icon and the tag "number,index", so types
		/// [1, 4, 1] give b1 tagged "1,0", an untagged via pin, and b2 tagged "2,2".
		/// </summary>
		private void addPin(Place poi, Position pn, int i)
		{
			Pin pin = new Pin
			{
				Type = PinType.Place,
				Label = poi.title.sv,
				Position = pn
			};

			Xamarin.Forms.GoogleMaps.BitmapDescriptor icon2 = null;
			if (poi.placeTypeId == 4)
            {
				icon2 = BitmapDescriptorFactory.FromBundle("via_gra.png");
			}
            else
            {
				if (poi.placeTypeId==2)
                {
					icon2 = BitmapDescriptorFactory.FromBundle("b_gra.png");
				}
                else
                {
					icon2 = BitmapDescriptorFactory.FromBundle("b" + routePointCounter.ToString() + "_gra.png");
					pin.Tag = routePointCounter.ToString() + "," + i.ToString();
					routePointCounter++;
				}
            }
			
			pin.Icon = icon2;
			pin.Anchor = new Point(.5, .5);
			pin.ZIndex = 1;

			if (MyMap != null)
				MyMap.Pins.Add(pin);

			if (poi.placeTypeId != 2)
			{
				poiPins[i] = pin;
			}
		}

		private void MyMap_PinClicked(object sender, PinClickedEventArgs e)
		{
		}

		public void updateMap(string str, bool add)
		{
			lbl.Text = str;
		}


		/// <summary>
		/// Makes routePoints[counter] the target: its coordinates go to targLat and targLng for
		/// printLoc, and its pin turns dark. counter must be below routePoints.Count.
		/// </summary>
		public void newTarget()
		{
			var thisPoint = routePoints[counter];
			targLat = double.Parse(thisPoint.latitude, System.Globalization.CultureInfo.InvariantCulture);
			targLng = double.Parse(thisPoint.longitude, System.Globalization.CultureInfo.InvariantCulture);

			if (thisPoint.placeTypeId == 4)
			{
				poiPins[counter].Icon = BitmapDescriptorFactory.FromBundle("via_bla.png");
				routePointCounter++;
			}
			else
			{
				// poiFinderNum is the number of the next numbered stop, so numbered stops turn
				// b1_bla, then b2_bla and so on. This matches addPin's numbering because via stops
				// do not advance it. PoiFound later uses poiFinderNum-1 for the same stop.
				poiPins[counter].Icon = BitmapDescriptorFactory.FromBundle("b" + poiFinderNum.ToString() + "_bla.png");
				poiFinderNum++;
			}
		}
		private int poiFinderNum = 1;
		/// <summary>
		/// Runs on every GPS fix and every compass reading.
		/// </summary>
		private void printLoc()
		{


			int myDist = getDistance(myLat, myLng, targLat, targLng);



			if (withRoute)
			{
				var visDist = myDist;
				var distType = " m";
                // Whole-number division truncates: 4500 m shows as 4 km, and 23456 m as 2 mil, a
                // unit of 10000 m. Up to 1000 m, metres are shown.
                if (visDist > 10000)
                {
					distType = " mil";
					visDist = visDist / 10000;
                }
                else if(visDist > 1000)
                {
					distType = " km";
					visDist = visDist / 1000;
				}
                
				lbl.Text = poiPins[counter].Label + "(" + visDist.ToString() + distType + ")";

				if (naviOpen)
				{
					lblPilen.Text = myDist.ToString() + " m";

					// Angle from the current heading to the stop's bearing, with negative values
					// wrapped: a bearing of 10 and a heading of 350 give -340, then 20.
					double degD = get_bearing(myLat, myLng, targLat, targLng) - myHeading;
					if (degD < 0)
                    {
						degD += 360;
                    }
					pilen.Rotation = degD;
				
					// The phone vibrates while the arrow is within 20 degrees of straight ahead.
					if (degD> 340 || degD<20)
                    {
						if (MyGlobals.isAndroid)
                        {

							TimeSpan vibrationLenghts = TimeSpan.FromMilliseconds(200);
                            // On Android only every 31st aligned update vibrates. Vibration
                            // happens when pauseVibs is 0; it then counts 1 to 30 silently and
                            // wraps back to 0 on the 31st. GPS and compass updates both count.
                            // Other platforms vibrate with the default length on every aligned
                            // update.
                            if (pauseVibs < 1)
                            {
								Vibration.Vibrate(vibrationLenghts);
							}
							pauseVibs++;
							if (pauseVibs>30)
                            {
								pauseVibs = 0;
                            }

						}
						else
                        {
							Vibration.Vibrate();
                        }
					}



				}
				// Arrival means a distance strictly below the stop's radius. isSearching makes
				// this fire once, because PoiFound clears it.
				if (myDist < routePoints[counter].radius)
				{
					if (isSearching)
					{
						PoiFound();
					}
				}
			}
			// Sound zones and free points are checked even when the route has no stops.
			checkSFX();
			checkFrees();
		}
		public int pauseVibs;
		

		/// <summary>
		/// Redraws the route in three parts around the found stop, then shows the stop's content or
		/// passes a via stop.
		/// </summary>
		public async void PoiFound()
		{
			// Cleared first, so later updates during the awaited page push do not find the stop
			// again.
			isSearching = false;
			
			MyMap.Polylines.Clear();
			var beforePoly = new Polyline();
			beforePoly.StrokeColor = Color.FromHex("#b7b7b7");
			beforePoly.StrokeWidth = 2;
			beforePoly.Tag = "POLYLINEBE";

			var aktivPoly = new Polyline();
			aktivPoly.StrokeColor = Color.FromHex("#428ae2");
			aktivPoly.StrokeWidth = 2;
			
			aktivPoly.Tag = "POLYLINEAC";


			var afterPoly = new Polyline();
			afterPoly.StrokeColor = Color.FromHex("#707070");
			afterPoly.StrokeWidth = 2;
			afterPoly.Tag = "POLYLINEAF";

			for (int c = 0; c < routePoints.Count; c++)
			{
				Place aPoi = routePoints[c];
				double aLat = double.Parse(aPoi.latitude, System.Globalization.CultureInfo.InvariantCulture);
				double aLng = double.Parse(aPoi.longitude, System.Globalization.CultureInfo.InvariantCulture);

				if (c<counter)
                {
					beforePoly.Positions.Add(new Position(aLat, aLng));
				}
				else if (c == counter)
				{
					beforePoly.Positions.Add(new Position(aLat, aLng));
					aktivPoly.Positions.Add(new Position(aLat, aLng));
				}
				else if (c == counter + 1)
				{
					aktivPoly.Positions.Add(new Position(aLat, aLng));
					afterPoly.Positions.Add(new Position(aLat, aLng));
				}
                else
                {
					afterPoly.Positions.Add(new Position(aLat, aLng));
				}
			}
			// Each part is drawn only when it has two positions: there is no before line at the
			// first stop, and no active or after line when too few stops remain.
			if (counter > 0)
			{
				MyMap.Polylines.Add(beforePoly);
			}
			if (aktivPoly.Positions.Count > 1)
			{
				MyMap.Polylines.Add(aktivPoly);
			}
			if (afterPoly.Positions.Count > 1)
			{
				MyMap.Polylines.Add(afterPoly);
			}




			if (routePoints[counter].placeTypeId!=4)
            {
				Place soPoi = routePoints[counter];

				// The last two arguments are -1, where checkFrees passes the free point's index in
				// outputedFrees.
				await Navigation.PushModalAsync(new PoiPage(soPoi.title.sv,
					soPoi.chosenImageId,
					soPoi.htmlContent.sv,
					soPoi.soundsArray,
					soPoi.imagesArray,
					soPoi.moviesArray, this, -1, -1));
					
				// newTarget already advanced poiFinderNum for this stop, so its number is
				// poiFinderNum-1. The icon changes once the push completes.
				poiPins[counter].Icon = BitmapDescriptorFactory.FromBundle("b" + (poiFinderNum-1).ToString() + "_ljusgra.png");
            }
            else
            {
				// A type 4 point opens no content page: it is dimmed and passed at once as a closed
				// stop's page is, so the next target is picked, or the route ends after the last
				// point, and searching resumes without waiting for a page to close.
				poiPins[counter].Icon = BitmapDescriptorFactory.FromBundle("via_ljusgra.png");
				comingBackFromPoi(-1);
			}
			
			

		}

		


		/// <summary>
		/// For each zone, starts the sound on entry, sets the volume by depth on each update and
		/// pauses it on exit. activeSfxs records which zones are playing.
		/// </summary>
		private void checkSFX()
		{
			int count = outputedSfxes.Count;

			for (int s = 0; s < count; s++)
			{
				var aPoi = outputedSfxes[s].poi;
				double aLat = double.Parse(aPoi.latitude, System.Globalization.CultureInfo.InvariantCulture);
				double aLng = double.Parse(aPoi.longitude, System.Globalization.CultureInfo.InvariantCulture);
				int aRadius = aPoi.radius;


				int dist = getDistance(myLat, myLng, aLat, aLng);

				bool isActive = false;
				for (int a = 0; a < activeSfxs.Count; a++)
				{
					if (outputedSfxes[s] == activeSfxs[a])
					{
						isActive = true;
					}
				}

				if (dist < aRadius)
				{
					// Volume falls linearly from 1 at the centre to 0 at the edge: a radius of 50
					// and a distance of 10 give 40/50 = 0.8.
					double sfxVol = ((double)aRadius - dist) / aRadius;
					if (!isActive)
					{
						outputedSfxes[s].snd.Play();
						playingSfx = outputedSfxes[s].poi;
						outputedSfxes[s].snd.Volume = sfxVol;
						activeSfxs.Add(outputedSfxes[s]);
					}
					else
					{
						outputedSfxes[s].snd.Volume = sfxVol;
					}
					outputedSfxes[s].circ.FillColor = outputedSfxes[s].onCol;
				}
				else
				{
					outputedSfxes[s].circ.FillColor = outputedSfxes[s].offCol;
					if (isActive)
					{
						// Paused rather than stopped, so re-entering the zone resumes the looping
						// sound. playingSfx is cleared even if another zone is still playing.
						outputedSfxes[s].snd.Pause();
						playingSfx = null;
						activeSfxs.Remove(outputedSfxes[s]);
					}
				}
			}


			// With no zones the loop never runs, so playingSfx is cleared here.
			if (count < 1 && playingSfx!=null)
			{
				playingSfx = null;
			}

		}



        /// <summary>
        /// Opens a free point's page when the user is inside its radius. openedFree stops the same
        /// point from reopening on every update while the user stays inside. Entering another free
        /// point replaces it, so the first one can open again later.
        /// </summary>
        private void checkFrees()
        {
            int count = outputedFrees.Count;
			for (int f = 0; f < count; f++)
			{
				
				var aPoi = outputedFrees[f].poi;
				double aLat = double.Parse(aPoi.latitude, System.Globalization.CultureInfo.InvariantCulture);
				double aLng = double.Parse(aPoi.longitude, System.Globalization.CultureInfo.InvariantCulture);
				int aRadius = aPoi.radius;


				int dist = getDistance(myLat, myLng, aLat, aLng);

				if (dist<aRadius)
                {
					if (openedFree != outputedFrees[f])
                    {
						// The push is not awaited. The free point's index f is passed to the page,
						// matching the id that freeTheFree expects.
						Navigation.PushModalAsync(new PoiPage(outputedFrees[f].poi.title.sv,
												   outputedFrees[f].poi.chosenImageId,
												   outputedFrees[f].poi.htmlContent.sv,
												   outputedFrees[f].poi.soundsArray,
												   outputedFrees[f].poi.imagesArray,
												   outputedFrees[f].poi.moviesArray, this, f, -1));
                        
						
						openedFree = outputedFrees[f];
						outputedFrees[f].freePin.Icon = BitmapDescriptorFactory.FromBundle("b_ljusgra.png");

					}
				}
			}
		}

		public void freeTheFree(int id)
        {
			// The opened free point is blocked from reopening for 120 seconds after this call.
			// Then the block is cleared, unless another free point has been opened since, and the
			// pin goes back to grey. The id is the index into outputedFrees that was passed to PoiPage.
			Device.StartTimer(TimeSpan.FromSeconds(120), () =>
			{
				if (openedFree == outputedFrees[id])
				{
					openedFree = null;
				}
				outputedFrees[id].freePin.Icon = BitmapDescriptorFactory.FromBundle("b_gra.png");

				return false;
			});
		}

		private OutputedFree openedFree;




		/// <summary>
		/// naviOpen gates the arrow, distance text and vibration in printLoc.
		/// </summary>
		private void Navi_Clicked(object sender, EventArgs e)
		{
			
			if (!naviOpen)
			{
				naviPage.IsVisible = true;
				naviOpen = true;

			}
            else
            {
				naviPage.IsVisible = false;
				naviOpen = false;
			}
		}

        private void MapType_Clicked(object sender, EventArgs e)
        {
            // The button shows the map type a tap switches to.
            if (MyMap.MapType == MapType.Satellite)
            {
				MyMap.MapType = MapType.Street;
				btn_mapType.ImageSource = "btn_sat.png";
            }
            else
            {
				MyMap.MapType = MapType.Satellite;
				btn_mapType.ImageSource = "btn_street.png";
			}
		}

        
		/// <summary>
		/// Resets the route after the last stop. Pins go back to grey with their numbers and tags,
		/// the full grey line is drawn, and counter and both numbering counters start again.
		/// </summary>
		public void routeFinished()
        {

			isSearching = false;
			// Searching pauses for 20 seconds, then resumes with newTarget on stop 0, because
			// counter is reset below before the timer fires. Returning false runs the timer once.
			Device.StartTimer(TimeSpan.FromSeconds(20), () =>
			{
				isSearching = true;
				newTarget();
				return false;
			});

			lbl.Text = "Finished";
			int i = 1;

			var normalPoly = new Polyline();
			normalPoly.StrokeColor = Color.Gray;
			normalPoly.StrokeWidth = 2;
			normalPoly.Tag = "POLYLINE";

			for (int n = 0; n < routePoints.Count; n++)
            {
				if (routePoints[n].placeTypeId== 4)
                {
					poiPins[n].Icon = BitmapDescriptorFactory.FromBundle("via_gra.png");
				}
                else
                {
					poiPins[n].Tag = i.ToString() + "," + n.ToString();
					// Numbered the same way as addPin, so tags again read "number,index".
					poiPins[n].Icon = BitmapDescriptorFactory.FromBundle("b" + i.ToString() + "_gra.png");
					i++;
				}
				double cLat = double.Parse(routePoints[n].latitude, System.Globalization.CultureInfo.InvariantCulture);
				double cLng = double.Parse(routePoints[n].longitude, System.Globalization.CultureInfo.InvariantCulture);
				normalPoly.Positions.Add(new Position(cLat, cLng));
			}
			if (routePoints.Count > 1)
			{
				MyMap.Polylines.Add(normalPoly);
			}
			counter = 0;
			routePointCounter = 1;
			poiFinderNum = 1;
		}

		/// <summary>
		/// Any running listener is stopped first; neither the stop nor the start call is awaited.
		/// Updates are requested every 500 ms with no minimum movement, and both the position and
		/// compass handlers feed printLoc.
		/// </summary>
		public void startGps()
		{
			var compass = CrossCompass.Current;
			
			var locator = CrossGeolocator.Current;
			if (locator.IsListening)
			{
				locator.StopListeningAsync();
			}


			locator.DesiredAccuracy = 50;
			locator.PositionChanged += geolocator_PositionChanged;
			locator.StartListeningAsync(TimeSpan.FromMilliseconds(500), 0);

			

			compass.CompassChanged += Compas_CompassChanged;
			compass.Start(Plugin.Compass.Abstractions.SensorSpeed.Normal);
			
			// initMap runs after the handlers are attached.
			initMap();

		}

		/// <summary>
		/// Stores the fix, then recomputes distances, target state and zones.
		/// </summary>
		private void geolocator_PositionChanged(object sender, Plugin.Geolocator.Abstractions.PositionEventArgs e)
		{
			myLat = e.Position.Latitude;
			myLng = e.Position.Longitude;
			myAcc = e.Position.Accuracy;

			printLoc();
		}

		private void Compas_CompassChanged(object sender, Plugin.Compass.Abstractions.CompassChangedEventArgs e)
		{
			// Only the heading changes here; printLoc uses it to turn the arrow.
			myHeading = e.Heading;
			printLoc();
		}


	}
}

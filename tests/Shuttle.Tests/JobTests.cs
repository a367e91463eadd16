using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Shuttle.Tests
{
	// One test for each job of the app, driven as a person drives it.
	public class JobTests
	{
		[Fact]
		public void StartPage_ListsToursInSwedishOrder_WithCardsForFeatured()
		{
			string screen = new Harness().Phone.Screen();
			Assert.DoesNotContain("Hämtar utställningar", screen);
			string list = screen.Substring(screen.IndexOf("Utställningar A-Ö"));
			// Swedish sorts Ä and Ö after Z, so this order shows a Swedish comparison rather than
			// an ordinal or English one.
			Assert.True(list.IndexOf("\"Runda\"") < list.IndexOf("\"Ängen\"") && list.IndexOf("\"Ängen\"") < list.IndexOf("\"Öster\""));
			// Everything above the A-Ö heading is the featured cards; Öster appears only in the
			// list, so it is not featured.
			string cards = screen.Substring(0, screen.IndexOf("Utställningar A-Ö"));
			Assert.Contains("Image (tap) \"" + Harness.Media + "images/g.png\"", cards);
			Assert.Contains("angen/images/g.png", cards);
			Assert.DoesNotContain("Öster", cards);
			// With the server out of reach the loading frame stays, and the map button waits for the tours.
			Environment.SetEnvironmentVariable("SHUTTLE_SERVER", "http://127.0.0.1:1/");
			var offline = new Phone.Phone(new StringWriter());
			offline.Start(() => new App());
			// The second gives the failed fetch time to happen before the screen is read.
			offline.Command("wait 1");
			// Tapping the map button before the tours have loaded must leave the start page in
			// place.
			offline.Command("tap karta.png");
			screen = offline.Screen();
			Assert.Contains("== ShuttlePage ==", screen);
			Assert.Contains("Hämtar utställningar", screen);
		}

		[Fact]
		public void TourPage_ShowsTheTour_AndBackReturns()
		{
			var phone = new Harness();
			string screen = phone.Do("tap Öster");
			Assert.Contains("== InfoRouteView ==", screen);
			Assert.Contains("Label \"Öster\"", screen);
			Assert.Contains("Label \"Staden\"", screen);
			Assert.Contains("HtmlLabel \"<p>Kort.</p>\"", screen);
			Assert.Contains("oster/images/g.png", screen);
			Assert.Contains("== ShuttlePage ==", phone.Do("tap arrow.png"));
		}

		[Fact]
		public void ToursMap_PinShowsPanel_SeMerOpensTour()
		{
			var phone = new Harness();
			string screen = phone.Do("tap karta.png");
			Assert.Contains("pin \"Öster\"", screen);
			Assert.DoesNotContain("Se mer", screen);
			// Tapping the pin opens the panel with the tour's short text and the Se mer button.
			screen = phone.Do("tap Ängen");
			Assert.Contains("Label \"<p>Kort.</p>\"", screen);
			Assert.Contains("Button (tap) \"Se mer\"", screen);
			screen = phone.Do("tap Se mer");
			Assert.Contains("== InfoRouteView ==", screen);
			Assert.Contains("Label \"Ängen\"", screen);
			// Back from a tour opened from the map returns to the map, not to the start page.
			Assert.Contains("== RoutesOnMapView ==", phone.Do("tap arrow.png"));
			Assert.DoesNotContain("Se mer", phone.Do("tap kryss.png"));
			Assert.Contains("== ShuttlePage ==", phone.Do("tap arrow.png"));
		}

		[Fact]
		public void StartTour_ReportsTheStart_AndOpensTheMap()
		{
			// TryGetValue leaves before at 0 when runda has never been started, so the check works
			// whichever test ran first.
			Server.Program.Starts.TryGetValue("runda", out int before);
			string screen = Harness.OnTour().Phone.Screen();
			Assert.Equal(before + 1, Server.Program.Starts["runda"]);
			Assert.Contains("== MapPage ==", screen);
			Assert.Contains("Label \"Runda\"", screen);
			// Stops by ordernumber, placeTypeId 0 as a stop, the via point unnumbered.
			Assert.Contains("pin \"S1\" icon b1_bla.png tag 1,0", screen);
			// The via point has an empty tag, so the tag text is followed directly by the line
			// break.
			Assert.Contains("pin \"V\" icon via_gra.png tag \n", screen);
			Assert.Contains("pin \"S2\" icon b2_gra.png tag 2,2", screen);
			Assert.Contains("pin \"S3\" icon b3_gra.png tag 3,3", screen);
			Assert.Contains("pin \"F1\" icon b_gra.png", screen);
			// Z1 gets no pin; it shows instead as the circle checked below.
			Assert.DoesNotContain("pin \"Z1\"", screen);
			Assert.Contains("line POLYLINE #FF808080 4 points", screen);
			// #44 is the fill while the user is outside the zone;
			// SoundZone_LoopsLouderTowardsTheCentre_AndPausesOutside checks #99 once inside.
			Assert.Contains("circle 59.002,18.005 radius 100 m fill #44334433", screen);
			// A tour the server lacks leaves its page as it was, with Starta enabled again.
			var oster = new Harness();
			oster.Do("tap Öster", "tap Starta");
			// Waiting for the enabled Starta button proves the failed start turned it back on and
			// left the page open.
			Assert.Contains("== InfoRouteView ==", oster.WaitFor("Button (tap) \"Starta\""));
		}

		[Fact]
		public void Guidance_LeadsFromStopToStop_AndStartsOverAfterTheEnd()
		{
			var phone = Harness.OnTour();
			// 58.995 is 0.005 degrees of latitude south of S1 at 59.0, which is about 556 m, since
			// one degree of latitude is about 111.2 km.
			Assert.Contains("Label \"S1(556 m)\"", phone.Do("gps 58.995 18.0"));
			// Reaching S1 opens its point page.
			string screen = phone.Do("gps 59.0 18.0");
			Assert.Contains("== PoiPage ==", screen);
			screen = phone.Do("tap kryss.png");
			Assert.Contains("pin \"S1\" icon b1_ljusgra.png", screen);
			Assert.Contains("pin \"V\" icon via_bla.png", screen);
			// The lines split at the found stop: none before the first, its leg, the rest after.
			Assert.DoesNotContain("POLYLINEBE", screen);
			Assert.Contains("line POLYLINEAC #FF428AE2 2 points", screen);
			Assert.Contains("line POLYLINEAF #FF707070 3 points", screen);
			// Passing 59.001 and then 59.0015 marks the via point as passed and makes S2 the blue
			// target; 59.0015 to 59.002 is 0.0005 degrees, or about 56 m.
			screen = phone.Do("gps 59.001 18.0", "gps 59.0015 18.0");
			Assert.Contains("pin \"V\" icon via_ljusgra.png", screen);
			Assert.Contains("pin \"S2\" icon b2_bla.png", screen);
			Assert.Contains("Label \"S2(56 m)\"", screen);
			Assert.Contains("Label \"S2\"", phone.Do("gps 59.002 18.0"));
			screen = phone.Do("tap kryss.png");
			Assert.Contains("line POLYLINEBE #FFB7B7B7 3 points", screen);
			Assert.Contains("line POLYLINEAC #FF428AE2 2 points", screen);
			Assert.DoesNotContain("POLYLINEAF", screen);
			// 59.003 reaches S3, the last stop, so closing its page ends the route.
			phone.Do("gps 59.003 18.0");
			screen = phone.Do("tap kryss.png");
			Assert.Contains("Label \"Finished\"", screen);
			Assert.Contains("pin \"S3\" icon b3_gra.png", screen);
			Assert.Contains("line POLYLINE #FF808080 4 points", screen);
			Assert.Contains("pin \"S1\" icon b1_gra.png", screen);
			// After the wait the route starts over, and S1 is the target again.
			Assert.Contains("pin \"S1\" icon b1_bla.png", phone.Do("wait 20.2"));
			// A via point as the last point ends the route, as the last stop does.
			var angen = Harness.OnAngen();
			angen.Do("gps 59.1 18.0", "tap kryss.png");
			Assert.Contains("Label \"Finished\"", angen.Do("gps 59.101 18.0"));
		}

		[Fact]
		public void Arrow_TurnsByBearingLessHeading_AndVibratesWhenPointing()
		{
			var phone = Harness.OnTour();
			phone.Do("gps 58.995 18.0");
			Assert.Contains("Label \"Starting\"", phone.Do("tap pilNav.png"));
			string screen = phone.Do("heading 90");
			// The bearing to S1 due north is 0, and 0 minus the heading of 90 is -90, which folds
			// to 270.
			Assert.Contains("Image \"pil5.png\" rotation 270", screen);
			Assert.Contains("Label \"556 m\"", screen);
			Assert.DoesNotContain("vibration", phone.Log.ToString());
			// 0 - 10 = -10 folds to 350, within 20 degrees of pointing, so Android vibrates for
			// 200 ms.
			Assert.Contains("rotation 350", phone.Do("heading 10"));
			Assert.Contains("vibration: 200 ms", phone.Log.ToString());
			Assert.DoesNotContain("pil5.png", phone.Do("tap pilNav.png"));
		}

		[Fact]
		public void SoundZone_LoopsLouderTowardsTheCentre_AndPausesOutside()
		{
			var phone = Harness.OnTour();
			string screen = phone.Do("gps 59.002 18.0045");
			// The centre is 0.0005 degrees of longitude east, about 29 m at latitude 59 (111.2 km
			// times cos 59 is about 57 km per degree); 1 - 29/100 gives 0.71.
			Assert.Contains("sound playing loop volume 0.71", screen);
			Assert.Contains("fill #99334433", screen);
			Assert.Contains("sound playing loop volume 1.00", phone.Do("gps 59.002 18.005"));
			// 18.01 is about 286 m from the centre, outside the 100 m zone, so the loop pauses and
			// the fill goes back to #44.
			screen = phone.Do("gps 59.002 18.01");
			Assert.Contains("sound paused loop", screen);
			Assert.Contains("fill #44334433", screen);
			// A zone whose sound the server lacks still shows, and fills when entered.
			Assert.Contains("circle 59.1,18.005 radius 50 m fill #99334433", Harness.OnAngen().Do("wait 1", "gps 59.1 18.005"));
		}

		[Fact]
		public void FreePoint_OpensOnce_AndAgain120SecondsAfterClosing()
		{
			var phone = Harness.OnTour();
			string screen = phone.Do("gps 59.0 18.005");
			Assert.Contains("Label \"F1\"", screen);
			screen = phone.Do("tap kryss.png");
			Assert.Contains("pin \"F1\" icon b_ljusgra.png", screen);
			// Leaving and re-entering within the 120 seconds does not reopen the point page.
			Assert.Contains("== MapPage ==", phone.Do("gps 59.0 18.01", "gps 59.0 18.005"));
			// After 120 seconds the grey icon returns and the point can open again.
			Assert.Contains("pin \"F1\" icon b_gra.png", phone.Do("wait 120"));
			Assert.Contains("Label \"F1\"", phone.Do("gps 59.0 18.005"));
		}

		[Fact]
		public void List_ShowsStopsAndOtherPoints_AndStartsTheRouteAtAStop()
		{
			var phone = Harness.OnTour();
			string screen = phone.Do("tap Lista");
			string list = screen.Substring(screen.IndexOf("Rundans punkter"));
			Assert.Contains("Label (tap) \"S2\"", list);
			Assert.DoesNotContain("\"V\"", list);
			Assert.True(list.IndexOf("Övriga punkter") < list.IndexOf("Label (tap) \"F1\""));
			Assert.Contains("Label \"F1\"", phone.Do("tap F1"));
			phone.Do("tap kryss.png");
			screen = phone.Do("tap S3", "tap Starta rundan här");
			Assert.Contains("pin \"S1\" icon b1_ljusgra.png", screen);
			Assert.Contains("pin \"S2\" icon b2_ljusgra.png", screen);
			Assert.Contains("pin \"S3\" icon b3_bla.png", screen);
			Assert.DoesNotContain("Rundans punkter", phone.Do("tap Karta"));
		}

		[Fact]
		public void Keypad_OpensThePointWithThatNumber_AndGpsModeReturns()
		{
			var phone = Harness.OnTour();
			string screen = phone.Do("tap GPSbla.png");
			// The QR button is shown disabled in keypad mode.
			Assert.Contains("Button (tap) (disabled) \"QRKnappVit.png\"", screen);
			screen = phone.Do("tap numpadKnappVit.png");
			Assert.Contains("Label \"_\"", screen);
			Assert.DoesNotContain("▶", screen);
			// The Go button appears only once a digit has been entered; in testdata, number 5 is
			// S2.
			screen = phone.Do("tap 5");
			Assert.Contains("Button (tap) \"▶\"", screen);
			Assert.Contains("Label \"S2\"", phone.Do("tap ▶"));
			phone.Do("tap kryss.png", "tap numpadBla.png");
			Assert.DoesNotContain("Label \"_\"", phone.Do("tap GPSknappVit.png"));
		}

		[Fact]
		public void MapType_SwitchesSatelliteAndStreet()
		{
			var phone = Harness.OnTour();
			Assert.Contains("Map (tap) Satellite", phone.Phone.Screen());
			string screen = phone.Do("tap btn_street.png");
			Assert.Contains("Map (tap) Street", screen);
			Assert.Contains("Map (tap) Satellite", phone.Do("tap btn_sat.png"));
		}

		[Fact]
		public void PointPage_PlaysItsSound_WithPauseSeekAndMovie()
		{
			var phone = Harness.OnTour();
			string screen = phone.Do("gps 59.0 18.0");
			Assert.Contains("CarouselView 2 items \"" + Harness.Media + "images/a.png\" \"" + Harness.Media + "images/b.png\"", screen);
			Assert.Contains("HtmlLabel \"<p>S1 text</p>\"", screen);
			phone.WaitFor("sound playing volume 1.00");
			Assert.Contains("sound paused", phone.Do("tap II"));
			Assert.Contains("Button (tap) \"||\"", phone.Do("tap ►"));
			// Sliding while paused plays from there, and the button and the time follow.
			screen = phone.Do("tap ||", "slide 50");
			// Sliding to 50 on a 2 s sound puts the position at 1.0 s and starts playing.
			Assert.Contains("sound playing volume 1.00 1.0 / 2.0 s", screen);
			Assert.Contains("Button (tap) \"||\"", screen);
			phone.WaitFor("00:01 / 00:02");
			// When the sound ends the time reads zero, the slider returns to 0 and the button goes
			// back to play.
			screen = phone.WaitFor("00:00 / 00:00");
			Assert.Contains("Button (tap) \"►\"", screen);
			Assert.Contains("MySlider 0 of", screen);
			Assert.Contains("VideoPlayer playing " + Harness.Media + "movies/m.mp4", phone.Do("tap Starta film"));
			Assert.Contains("== PoiPage ==", phone.Do("tap kryss.png"));
			// Playback resumes after the movie closes, and closing the page stops the sound.
			phone.Do("tap ►");
			Assert.Contains("sound playing volume 1.00", phone.Phone.Screen());
			Assert.Contains("sound stopped volume 1.00", phone.Do("tap kryss.png"));
			// A sound the server lacks leaves the page without its sound bar.
			var angen = Harness.OnAngen();
			angen.Do("gps 59.1 18.0");
			Assert.Contains("Label \"A1\"", angen.WaitFor("MySlider", false));
		}

		[Fact]
		public void MapBack_ReturnsToTheTourPage()
		{
			Assert.Contains("== InfoRouteView ==", Harness.OnTour().Do("tap arrow.png"));
		}
	}
}

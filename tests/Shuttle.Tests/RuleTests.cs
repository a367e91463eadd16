/*
 * Checks, through the same Harness commands and screen text as the job tests, the edge rules of
 * distance labels, arrow folding and vibration, keypad entry, restarting a route and cutting long
 * descriptions. Each expected value follows from the testdata coordinates.
 */
using System.Linq;
using Xunit;

namespace Shuttle.Tests
{
	// The rules and branches the jobs rest on.
	public class RuleTests
	{
		[Fact]
		public void DistanceLabel_MetresKilometresAndMil_ByIntegerDivision()
		{
			var phone = Harness.OnTour();
			Assert.Contains("Label \"S1(556 m)\"", phone.Do("gps 58.995 18.0"));
			// 0.025 degrees is about 2780 m, and integer division by 1000 gives 2 km.
			Assert.Contains("Label \"S1(2 km)\"", phone.Do("gps 58.975 18.0"));
			// 0.12 degrees is about 13.3 km, and dividing by 10000, the Swedish mil, gives 1.
			Assert.Contains("Label \"S1(1 mil)\"", phone.Do("gps 58.88 18.0"));
			Assert.Contains("Label \"S1(2 mil)\"", phone.Do("gps 58.8 18.0"));
		}

		/// <summary>
		/// Rotation 20 does not count as pointing but 19 and 341 do, so pointing means within 20
		/// degrees of 0 with both ends excluded. iOS vibrates for 500 ms on each pointing update.
		/// </summary>
		[Fact]
		public void Arrow_FoldsIntoZeroTo360_AndPointsWithin20Degrees()
		{
			var phone = Harness.OnTour("iOS");
			phone.Do("gps 58.995 18.0", "tap pilNav.png");
			int vibrations() => phone.Log.ToString().Split("vibration: 500 ms").Length - 1;
			Assert.Contains("rotation 20", phone.Do("heading 340"));
			Assert.Equal(0, vibrations());
			Assert.Contains("rotation 19", phone.Do("heading 341"));
			Assert.Equal(1, vibrations());
			Assert.Contains("rotation 341", phone.Do("heading 19"));
			Assert.Equal(2, vibrations());
			phone.Do("heading 20");
			Assert.Equal(2, vibrations());
			// Android vibrates shorter, then skips the next 30 updates while pointing.
			var android = Harness.OnTour();
			android.Do("gps 58.995 18.0", "tap pilNav.png", "heading 10", "heading 350");
			// Heading 350 gives rotation 10, also pointing, but it is skipped, so only one 200 ms
			// vibration is logged.
			Assert.Single(android.Log.ToString().Split('\n').Where(l => l.StartsWith("vibration: 200 ms")));
		}

		[Fact]
		public void Keypad_EraseEmptiesToPlaceholder_LastNumberWins_UnknownAlerts()
		{
			var phone = Harness.OnTour();
			phone.Do("tap GPSbla.png", "tap numpadKnappVit.png");
			Assert.Contains("Label \"12\"", phone.Do("tap 1", "tap 2"));
			// Erasing both digits brings back the placeholder and hides the Go button.
			string screen = phone.Do("tap ⌫", "tap ⌫");
			Assert.Contains("Label \"_\"", screen);
			Assert.DoesNotContain("▶", screen);
			Assert.Contains("Label \"S2\"", phone.Do("tap 5", "tap ▶"));
			phone.Do("tap kryss.png");
			screen = phone.Do("tap 9", "tap ▶");
			// An unknown number alerts, resets the entry to the placeholder and stays on the map.
			Assert.Contains("alert: Alert: Nummret finns tyvärr inte i denna utställningen [OK]", phone.Log.ToString());
			Assert.Contains("Label \"_\"", screen);
			Assert.Contains("== MapPage ==", screen);
		}

		[Fact]
		public void StartHere_FromTheLastStopTarget_JumpsBackAndRenumbers()
		{
			var phone = Harness.OnTour();
			// Passing S1, V and S2 leaves S3, the last stop, as the target.
			phone.Do("gps 59.0 18.0", "tap kryss.png", "gps 59.001 18.0", "gps 59.002 18.0", "tap kryss.png");
			Assert.Contains("pin \"S3\" icon b3_bla.png", phone.Phone.Screen());
			string screen = phone.Do("tap Lista", "tap S2", "tap Starta rundan här", "gps 58.995 18.0");
			Assert.DoesNotContain("Finished", screen);
			// Starting at S2 from there does not finish the route; 58.995 to 59.002 is 0.007
			// degrees, or about 778 m.
			Assert.Contains("Label \"S2(778 m)\"", screen);
			Assert.Contains("pin \"S1\" icon b1_ljusgra.png", screen);
			Assert.Contains("pin \"V\" icon via_ljusgra.png", screen);
			Assert.Contains("pin \"S2\" icon b2_bla.png", screen);
		}

		[Fact]
		public void ToursMap_CutsTheDescriptionAt110Characters()
		{
			var phone = new Harness();
			// Each repeated phrase is 20 characters, so the whole text is 3 + 160 + 4 = 167; the
			// 110-character cut includes the opening tag.
			string text = "<p>" + string.Concat(Enumerable.Repeat("Runda genom staden. ", 8)) + "</p>";
			Assert.Contains("Label \"" + text.Substring(0, 110) + " ....\"", phone.Do("tap karta.png", "tap Runda"));
		}
	}
}

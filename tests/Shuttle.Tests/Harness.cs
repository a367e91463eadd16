using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Shuttle.Tests
{
	// The app as App starts it, on the stand-in phone, against the stand-in server with testdata/.
	public class Harness
	{
		static readonly Lazy<string> server = new Lazy<string>(() =>
		{
			var app = Server.Program.Build(new[] { "--urls", "http://127.0.0.1:0", "--data", Path.Combine(AppContext.BaseDirectory, "testdata") });
			app.StartAsync().Wait();
			return app.Urls.First() + "/";
		});

		public static string Media => server.Value + "shuttle/runda/";

		public readonly StringWriter Log = new StringWriter();
		public readonly Phone.Phone Phone;

		public Harness(string platform = "Android")
		{
			Environment.SetEnvironmentVariable("SHUTTLE_SERVER", server.Value);
			Phone = new Phone.Phone(Log, platform);
			Phone.Start(() => new App());
			WaitFor("Label (tap) \"Öster\"");
		}

		// Starts a tour and waits for it to show: by default the Runda tour, until its sound zone has loaded.
		public static Harness OnTour(string platform = "Android", string tour = "Runda", string loaded = "sound stopped loop")
		{
			var harness = new Harness(platform);
			harness.Do("tap " + tour, "tap Starta");
			harness.WaitFor(loaded);
			return harness;
		}

		// The Ängen tour, whose sounds the server lacks and whose last point is a via point.
		public static Harness OnAngen() => OnTour(tour: "Ängen", loaded: "== MapPage ==");

		public string Do(params string[] commands)
		{
			foreach (string command in commands)
				Phone.Command(command);
			return Phone.Screen();
		}

		// Waits for the text to show, or with shown false to be gone.
		public string WaitFor(string text, bool shown = true)
		{
			for (int i = 0; i < 200; i++)
			{
				string screen = Do("wait 0.05");
				if (screen.Contains(text) == shown)
					return screen;
			}
			throw new Xunit.Sdk.XunitException((shown ? "Not on screen: " : "Still on screen: ") + text + "\n" + Phone.Screen());
		}
	}
}

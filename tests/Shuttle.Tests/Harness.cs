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

		// Starts the Runda tour and waits for its sound zone to load.
		public static Harness OnTour(string platform = "Android")
		{
			var harness = new Harness(platform);
			harness.Do("tap Runda", "tap Starta");
			harness.WaitFor("sound stopped loop");
			return harness;
		}

		public string Do(params string[] commands)
		{
			foreach (string command in commands)
				Phone.Command(command);
			return Phone.Screen();
		}

		public string WaitFor(string text)
		{
			for (int i = 0; i < 200; i++)
			{
				string screen = Do("wait 0.05");
				if (screen.Contains(text))
					return screen;
			}
			throw new Xunit.Sdk.XunitException("Not on screen: " + text + "\n" + Phone.Screen());
		}
	}
}

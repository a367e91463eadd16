// Stand-in phone: the console that plays the phone for the app. Usage:
//   dotnet run --project stubs/Phone [-- --platform iOS]
// then one command a line on standard input: look, tap TEXT, gps LAT LNG [ACCURACY], heading DEG,
// slide VALUE, wait SECONDS, quit.
using System;

namespace Phone
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string platform = args.Length > 1 && args[0] == "--platform" ? args[1] : "Android";
			var phone = new Phone(Console.Out, platform);
			try
			{
				phone.Start(() => new Shuttle.App());
				Console.Write(phone.Screen());
				string line;
				while ((line = Console.ReadLine()) != null && phone.Command(line))
				{
				}
			}
			catch (PhoneCrashedException)
			{
				return 1;
			}
			return 0;
		}
	}
}

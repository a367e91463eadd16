using System;

namespace Shuttle
{
	public static class MyGlobals
	{
		public static bool isAndroid;
		public static bool live;
		public static string mainFileUrl;
		public static string mainUrl;
		public static string choosenTitle;
		public static TourResponse choosenRoute;

		// With SHUTTLE_SERVER set (e.g. http://127.0.0.1:5080/), an address keeps its path and takes
		// that server in place of its scheme and host; unset, it stays as written.
		public static string serverUrl(string url)
		{
			string server = Environment.GetEnvironmentVariable("SHUTTLE_SERVER");
			if (string.IsNullOrEmpty(server))
			{
				return url;
			}
			return new Uri(new Uri(server), new Uri(url).AbsolutePath).ToString();
		}
	}
}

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
	}
}

/*
 * Starts the app with ShuttlePage as the root of a navigation stack.
 */
using Xamarin.Forms;

namespace Shuttle
{
	public class App : Application
	{
		public App()
		{
			MainPage = new NavigationPage(new ShuttlePage());
		}
	}
}

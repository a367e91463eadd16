/*
 * A black page with no navigation bar that plays the given address in a VideoPlayer, with a close
 * button above it.
 */
using Octane.Xamarin.Forms.VideoPlayer;
using Xamarin.Forms;

namespace Shuttle
{
	// The movie page that PoiPage opens with the movie's address.
	public class VideoView : ContentPage
	{
		public VideoView(string vidFile)
		{
			NavigationPage.SetHasNavigationBar(this, false);
			BackgroundColor = Color.Black;
			Button close = new Button
			{
				Image = "kryss.png",
				HorizontalOptions = LayoutOptions.End,
				Margin = new Thickness(0, 20, 20, 0),
				WidthRequest = 20,
				BackgroundColor = Color.Black
			};
			// Closing pops the modal stack, so this page is meant to be shown with PushModalAsync.
			close.Clicked += (sender, e) => Navigation.PopModalAsync();
			Content = new StackLayout
			{
				Children =
				{
					close,
					new VideoPlayer { Source = vidFile, VerticalOptions = LayoutOptions.FillAndExpand }
				}
			};
		}
	}
}

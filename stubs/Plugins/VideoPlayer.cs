// Stand-in for the Octane.Xamarin.Forms.VideoPlayer package (not served here): the player view
// with the address it plays; no picture.
using Xamarin.Forms;

namespace Octane.Xamarin.Forms.VideoPlayer
{
	public class VideoPlayer : View
	{
		public string Source { get; set; }
	}
}

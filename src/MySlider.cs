using System;
using Xamarin.Forms;

namespace Shuttle
{
	// A Slider that tells when a finger touches it and lets go; its renderer raises both.
	public class MySlider : Slider
	{
		public event EventHandler TouchDown;
		public event EventHandler TouchUp;

		public void SendTouchDown()
		{
			TouchDown?.Invoke(this, EventArgs.Empty);
		}

		public void SendTouchUp()
		{
			TouchUp?.Invoke(this, EventArgs.Empty);
		}
	}
}

// Stand-in phone: boots the device stand-ins and Xamarin.Forms on a main thread, hosts the app,
// prints the top page as text and carries out a person's commands (see ../../README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Plugin.Compass;
using Plugin.DeviceOrientation;
using Plugin.Geolocator;
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using GoogleMap = Xamarin.Forms.GoogleMaps.Map;

namespace Phone
{
	public class PhoneCrashedException : Exception
	{
		public PhoneCrashedException(Exception inner) : base("The app has crashed: " + inner, inner) { }
	}

	public class Phone
	{
		static readonly CultureInfo invariant = CultureInfo.InvariantCulture;

		readonly TextWriter output;
		public MainThread Main { get; } = new MainThread();
		public Application App { get; private set; }

		public Phone(TextWriter output, string runtimePlatform = "Android")
		{
			this.output = output;
			// The culture is fixed to sv-SE here, where a device takes it from the user's
			// settings.
			CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("sv-SE");
			CrossGeolocator.Current = new Geolocator();
			CrossCompass.Current = new Compass();
			CrossDeviceOrientation.Current = new OrientationLock();
			lock (CrossSimpleAudioPlayer.Players)
				CrossSimpleAudioPlayer.Players.Clear();
			CrossSimpleAudioPlayer.Current = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
			// Each vibration is written out as text here, where a device would vibrate.
			Xamarin.Essentials.Vibration.Vibrator = length => output.WriteLine("vibration: " + length.TotalMilliseconds + " ms");
			Xamarin.Essentials.DeviceDisplay.KeepScreenOn = false;
			Device.PlatformServices = new Platform(Main, runtimePlatform);
			Device.Info = new PhoneScreen();
			Device.SetIdiom(TargetIdiom.Phone);
			DependencyService.Register<ISystemResourcesProvider, SystemResources>();
			// Each alert is printed and answered at once with false, as if cancelled, where a
			// device shows a dialog and waits for a tap.
			MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
			{
				output.WriteLine("alert: " + alert.Title + ": " + alert.Message + " [" + (alert.Accept ?? alert.Cancel) + "]");
				alert.SetResult(false);
			});
		}

		// Starts the app as the OS would, and shows its first page.
		public void Start(Func<Application> create)
		{
			OnMain(() =>
			{
				App = create();
				App.ModalPushed += (s, e) => { Hide(Below(e.Modal)); Show(e.Modal); };
				App.ModalPopped += (s, e) => { Hide(e.Modal); Show(Top); };
				App.SendStart();
				Show(App.MainPage);
			});
		}

		IReadOnlyList<Page> Modals => App.MainPage.Navigation.ModalStack;

		public Page Top => Modals.Count > 0 ? Modals[Modals.Count - 1] : ((NavigationPage)App.MainPage).CurrentPage;

		Page Below(Page modal)
		{
			int i = Modals.ToList().IndexOf(modal);
			return i > 0 ? Modals[i - 1] : App.MainPage;
		}

		void Show(Page page)
		{
			// IsPlatformEnabled is set by hand here, where on a device a renderer sets it when it
			// draws the page.
			page.IsPlatformEnabled = true;
			if (page is NavigationPage navigation)
				navigation.CurrentPage.IsPlatformEnabled = true;
			page.SendAppearing();
		}

		static void Hide(Page page) => page.SendDisappearing();

		// Runs work on the main thread, then whatever it made ready; a crash there ends the app.
		void OnMain(Action action, double seconds = 0)
		{
			Main.Enqueue(action);
			try
			{
				Main.Run(TimeSpan.FromSeconds(seconds));
			}
			catch (Exception e)
			{
				output.WriteLine("crash: " + e);
				throw new PhoneCrashedException(e);
			}
		}

		// One command line; returns false on quit.
		public bool Command(string line)
		{
			string[] words = line.Trim().Split(' ', 2);
			string arg = words.Length > 1 ? words[1].Trim() : "";
			double[] numbers() => arg.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(n => double.Parse(n, invariant)).ToArray();
			switch (words[0])
			{
				case "":
				case "look":
					break;
				case "quit":
					return false;
				case "tap":
					OnMain(() => Tap(arg));
					break;
				case "gps":
					OnMain(() => { var n = numbers(); CrossGeolocator.Current.SendPosition(n[0], n[1], n.Length > 2 ? n[2] : 5); });
					break;
				case "heading":
					OnMain(() => CrossCompass.Current.SendHeading(numbers()[0]));
					break;
				case "slide":
					OnMain(() => Slide(numbers()[0]));
					break;
				case "wait":
					OnMain(() => { }, numbers()[0]);
					break;
				default:
					output.WriteLine("unknown command: " + line);
					return true;
			}
			output.Write(Screen());
			return true;
		}

		void Tap(string text)
		{
			var views = Visible(Top).Select(v => v.view).Where(Enabled).ToList();
			foreach (var view in views)
			{
				if (Shows(view) != text)
					continue;
				if (view is Button button)
				{
					button.SendClicked();
					return;
				}
				if (view is ImageButton imageButton)
				{
					imageButton.SendClicked();
					return;
				}
				View target = TapTarget(view);
				if (target != null)
				{
					target.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(target);
					return;
				}
			}
			// A map's pins lie under every view drawn over the map.
			foreach (var map in views.OfType<GoogleMap>())
			{
				var pin = map.Pins.FirstOrDefault(p => p.Label == text);
				if (pin != null)
				{
					map.SendPinClicked(pin);
					return;
				}
			}
			output.WriteLine("nothing to tap: " + text);
		}

		void Slide(double value)
		{
			var slider = Visible(Top).Select(v => v.view).OfType<Shuttle.MySlider>().FirstOrDefault();
			if (slider == null)
			{
				output.WriteLine("no slider");
				return;
			}
			slider.SendTouchDown();
			slider.Value = value;
			slider.SendTouchUp();
		}

		// Every visible view of the page in tree order, with its depth.
		static IEnumerable<(View view, int depth)> Visible(Element element, int depth = 0)
		{
			if (element is VisualElement ve && !ve.IsVisible)
				yield break;
			if (element is View view)
				yield return (view, depth);
			foreach (var child in ((IElementController)element).LogicalChildren)
				foreach (var found in Visible(child, depth + 1))
					yield return found;
		}

		static bool Enabled(Element element)
		{
			for (; element != null; element = element.Parent)
				if (element is VisualElement ve && !ve.IsEnabled)
					return false;
			return true;
		}

		// The view itself or the nearest view around it with a tap gesture, else null.
		static View TapTarget(View view)
		{
			for (Element e = view; e is View v; e = e.Parent)
				if (v.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
					return v;
			return null;
		}

		static bool Tappable(View view) => view is Button || view is ImageButton || view is GoogleMap || TapTarget(view) != null;

		static string File(ImageSource source)
		{
			if (source is FileImageSource file)
				return file.File;
			if (source is UriImageSource uri)
				return uri.Uri?.ToString();
			return null;
		}

		// What a view shows: its text, else its image file.
		static string Shows(View view)
		{
			switch (view)
			{
				case Label label: return label.Text;
				case Button button: return string.IsNullOrEmpty(button.Text) ? File(button.ImageSource) : button.Text;
				case ImageButton imageButton: return File(imageButton.Source);
				case Image image: return File(image.Source);
				default: return null;
			}
		}

		static string Hex(Color color) => color.IsDefault ? "default" : color.ToHex();

		static string Describe(View view)
		{
			switch (view)
			{
				case Label _:
				case Button _:
				case ImageButton _:
				case Image _:
					string rotation = view.Rotation != 0 ? " rotation " + view.Rotation.ToString("0.#", invariant) : "";
					return "\"" + Shows(view) + "\"" + rotation;
				case Slider slider:
					return slider.Value.ToString("0.#", invariant) + " of " + slider.Minimum.ToString(invariant) + ".." + slider.Maximum.ToString(invariant);
				case ActivityIndicator indicator:
					return indicator.IsRunning ? "running" : "stopped";
				case Octane.Xamarin.Forms.VideoPlayer.VideoPlayer video:
					return "playing " + video.Source;
				case CarouselView carousel:
					var items = (carousel.ItemsSource ?? new object[0]).Cast<object>().Select(item =>
					{
						var content = (View)carousel.ItemTemplate.CreateContent();
						content.BindingContext = item;
						return "\"" + Shows(content) + "\"";
					}).ToList();
					return items.Count + " items " + string.Join(" ", items);
				case GoogleMap map:
					var lines = new List<string> { map.MapType.ToString() };
					lines.AddRange(map.Pins.Select(p => "  pin \"" + p.Label + "\" icon " + p.Icon?.BundleName + " tag " + p.Tag));
					lines.AddRange(map.Polylines.Select(l => "  line " + l.Tag + " " + Hex(l.StrokeColor) + " " + l.Positions.Count + " points"));
					lines.AddRange(map.Circles.Select(c => "  circle " + c.Center.Latitude.ToString(invariant) + "," + c.Center.Longitude.ToString(invariant)
						+ " radius " + c.Radius.Meters.ToString(invariant) + " m fill " + Hex(c.FillColor)));
					return string.Join(Environment.NewLine, lines);
				default:
					return null;
			}
		}

		// The top page as text, then each loaded sound player.
		public string Screen()
		{
			var text = new StringWriter();
			text.WriteLine("== " + Top.GetType().Name + " ==");
			foreach (var (view, depth) in Visible(Top))
			{
				string shown = Describe(view);
				if (shown == null)
					continue;
				string marks = (Tappable(view) ? " (tap)" : "") + (Enabled(view) ? "" : " (disabled)");
				text.WriteLine(new string(' ', depth) + view.GetType().Name + marks + " " + shown);
			}
			lock (CrossSimpleAudioPlayer.Players)
				foreach (var player in CrossSimpleAudioPlayer.Players.Where(p => p.Duration > 0))
					text.WriteLine("sound " + player.State + (player.Loop ? " loop" : "") + " volume " + player.Volume.ToString("0.00", invariant)
						+ " " + player.CurrentPosition.ToString("0.0", invariant) + " / " + player.Duration.ToString("0.0", invariant) + " s");
			return text.ToString();
		}
	}
}

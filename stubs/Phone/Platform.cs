// Stand-in phone: the Xamarin.Forms platform services a renderer would give, on the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
	public class Platform : IPlatformServices
	{
		readonly MainThread main;

		public Platform(MainThread main, string runtimePlatform)
		{
			this.main = main;
			RuntimePlatform = runtimePlatform;
		}

		public string RuntimePlatform { get; }
		public bool IsInvokeRequired => Thread.CurrentThread != main.Thread;
		/// <summary>
		/// The theme is always Light here, where a device reports the user's theme.
		/// </summary>
		public OSAppTheme RequestedTheme => OSAppTheme.Light;

		public void BeginInvokeOnMainThread(Action action) => main.Enqueue(action);
		public void StartTimer(TimeSpan interval, Func<bool> callback) => main.StartTimer(interval, callback);
		public Ticker CreateTicker() => new PhoneTicker(main);
		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
		public string GetHash(string input) => GetMD5Hash(input);
		public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
		/// <summary>
		/// Every named colour is Color.Default and every native size is zero here, because no
		/// native views are drawn.
		/// </summary>
		public Color GetNamedColor(string name) => Color.Default;
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
		public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
		public IIsolatedStorageFile GetUserStoreForApplication() => new Storage();
		/// <summary>
		/// Opening an address does nothing here, where a device hands it to the system.
		/// </summary>
		public void OpenUriAction(Uri uri) { }
		public void QuitApplication() { }

		static readonly Dictionary<NamedSize, double> sizes = new Dictionary<NamedSize, double>
		{
			{ NamedSize.Micro, 10 }, { NamedSize.Small, 12 }, { NamedSize.Medium, 16 }, { NamedSize.Large, 20 },
			{ NamedSize.Body, 16 }, { NamedSize.Header, 24 }, { NamedSize.Title, 22 }, { NamedSize.Subtitle, 18 }, { NamedSize.Caption, 12 }
		};

		/// <summary>
		/// Font sizes come from this fixed table, with 14 for any other size, not from the device's
		/// settings.
		/// </summary>
		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => sizes.TryGetValue(size, out double value) ? value : 14;

		class PhoneTicker : Ticker
		{
			readonly MainThread main;
			bool enabled;

			public PhoneTicker(MainThread main) { this.main = main; }

			protected override void EnableTimer()
			{
				enabled = true;
				main.StartTimer(TimeSpan.FromMilliseconds(16), () => { if (enabled) SendSignals(16); return enabled; });
			}

			protected override void DisableTimer() { enabled = false; }
		}
	}

	// The app's own storage, a folder under the temp folder.
	public class Storage : IIsolatedStorageFile
	{
		static readonly string root = Path.Combine(Path.GetTempPath(), "shuttle-phone");

		static string Full(string path) => Path.Combine(root, path);

		public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
		public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
		public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
		public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
	}

	// A phone-sized screen: 360 x 640 units at three pixels a unit.
	public class PhoneScreen : DeviceInfo
	{
		public override Size PixelScreenSize => new Size(1080, 1920);
		public override Size ScaledScreenSize => new Size(360, 640);
		public override double ScalingFactor => 3;
	}

	public class SystemResources : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources() => new ResourceDictionary();
	}
}

// Stand-in for the Plugin.SimpleAudioPlayer package (not served here): a player that reads the
// whole stream, takes its duration from a WAV header and keeps time with the clock, with no sound.
// The end of playback is timed with the platform's Device.StartTimer.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xamarin.Forms;

namespace Plugin.SimpleAudioPlayer
{
	public interface ISimpleAudioPlayer
	{
		double Duration { get; }
		double CurrentPosition { get; }
		double Volume { get; set; }
		bool Loop { get; set; }
		event EventHandler PlaybackEnded;
		bool Load(Stream audioStream);
		void Play();
		void Pause();
		void Stop();
		void Seek(double position);
	}

	public static class CrossSimpleAudioPlayer
	{
		// Every player made since the phone booted, for the screen.
		public static List<SimpleAudioPlayer> Players { get; } = new List<SimpleAudioPlayer>();

		public static ISimpleAudioPlayer Current { get; set; } = CreateSimpleAudioPlayer();

		public static ISimpleAudioPlayer CreateSimpleAudioPlayer()
		{
			var player = new SimpleAudioPlayer();
			lock (Players)
				Players.Add(player);
			return player;
		}
	}

	public class SimpleAudioPlayer : ISimpleAudioPlayer
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();
		double position;
		double? playingSince;
		int session;
		byte[] data;

		public double Duration { get; private set; }
		/// <summary>
		/// Volume is only stored; this stub plays no sound at all, unlike the real player.
		/// </summary>
		public double Volume { get; set; } = 1.0;
		public bool Loop { get; set; }
		public string State { get; private set; } = "stopped";

		public event EventHandler PlaybackEnded;

		public double CurrentPosition
		{
			get
			{
				lock (this)
				{
					if (playingSince == null)
						return position;
					double p = position + clock.Elapsed.TotalSeconds - playingSince.Value;
					if (p < Duration)
						return p;
					return Loop && Duration > 0 ? p % Duration : Duration;
				}
			}
		}

		public bool Load(Stream audioStream)
		{
			var memory = new MemoryStream();
			audioStream.CopyTo(memory);
			lock (this)
			{
				data = memory.ToArray();
				// Duration comes only from a WAV header, so any other stream loads with Duration
				// 0, where the real player decodes its format.
				Duration = WavDuration(data);
				Halt("stopped", 0);
			}
			return true;
		}

		// RIFF/WAVE: the byte rate sits at offset 28, then the chunks follow from offset 12.
		static double WavDuration(byte[] d)
		{
			if (d.Length < 44 || d[0] != 'R' || d[8] != 'W')
				return 0;
			int byteRate = BitConverter.ToInt32(d, 28);
			for (int i = 12; i + 8 <= d.Length; i += 8 + BitConverter.ToInt32(d, i + 4))
			{
				if (d[i] == 'd' && d[i + 1] == 'a' && d[i + 2] == 't' && d[i + 3] == 'a')
					return byteRate > 0 ? (double)BitConverter.ToInt32(d, i + 4) / byteRate : 0;
			}
			return 0;
		}

		public void Play()
		{
			lock (this)
			{
				if (data == null || State == "playing")
					return;
				if (position >= Duration)
					position = 0;
				State = "playing";
				playingSince = clock.Elapsed.TotalSeconds;
				TimeEnd();
			}
		}

		public void Pause()
		{
			lock (this)
			{
				if (State == "playing")
					Halt("paused", CurrentPosition);
			}
		}

		public void Stop()
		{
			lock (this)
				Halt("stopped", 0);
		}

		public void Seek(double position)
		{
			lock (this)
			{
				this.position = Math.Max(0, Math.Min(position, Duration));
				if (playingSince != null)
				{
					playingSince = clock.Elapsed.TotalSeconds;
					TimeEnd();
				}
			}
		}

		void Halt(string state, double at)
		{
			State = state;
			position = at;
			playingSince = null;
			session++;
		}

		void TimeEnd()
		{
			int playing = ++session;
			if (Loop)
				return;
			Device.StartTimer(TimeSpan.FromSeconds(Duration - position), () =>
			{
				lock (this)
				{
					if (playing != session)
						return false;
					Halt("stopped", 0);
				}
				PlaybackEnded?.Invoke(this, EventArgs.Empty);
				return false;
			});
		}
	}
}

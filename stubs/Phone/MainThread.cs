// Stand-in phone: the platform's main thread, a queue of posted work and timers, run on the
// thread that made it. Awaits come back to it through its SynchronizationContext, as on a phone.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Phone
{
	public class MainThread : SynchronizationContext
	{
		class Timer
		{
			public TimeSpan Due;
			public TimeSpan Interval;
			public Func<bool> Callback;
		}

		readonly object gate = new object();
		readonly Queue<Action> queue = new Queue<Action>();
		readonly List<Timer> timers = new List<Timer>();
		readonly Stopwatch clock = Stopwatch.StartNew();

		public Thread Thread { get; } = Thread.CurrentThread;

		public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

		public override void Send(SendOrPostCallback d, object state)
		{
			if (Thread.CurrentThread == Thread)
			{
				d(state);
				return;
			}
			using (var done = new ManualResetEventSlim())
			{
				Enqueue(() => { try { d(state); } finally { done.Set(); } });
				done.Wait();
			}
		}

		public void Enqueue(Action action)
		{
			lock (gate)
			{
				queue.Enqueue(action);
				Monitor.PulseAll(gate);
			}
		}

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			lock (gate)
			{
				timers.Add(new Timer { Due = clock.Elapsed + interval, Interval = interval, Callback = callback });
				Monitor.PulseAll(gate);
			}
		}

		// Runs posted work and due timers for this long; with zero, only what is ready now.
		public void Run(TimeSpan span)
		{
			TimeSpan end = clock.Elapsed + span;
			while (true)
			{
				Action next = null;
				lock (gate)
				{
					if (queue.Count > 0)
						next = queue.Dequeue();
					else
					{
						Timer timer = null;
						foreach (var t in timers)
							if (t.Due <= clock.Elapsed && (timer == null || t.Due < timer.Due))
								timer = t;
						if (timer != null)
						{
							timers.Remove(timer);
							next = () =>
							{
								if (timer.Callback())
									StartTimer(timer.Interval, timer.Callback);
							};
						}
						else
						{
							TimeSpan now = clock.Elapsed;
							if (now >= end)
								return;
							TimeSpan wake = end;
							foreach (var t in timers)
								if (t.Due < wake)
									wake = t.Due;
							Monitor.Wait(gate, wake - now);
							continue;
						}
					}
				}
				SynchronizationContext.SetSynchronizationContext(this);
				next();
			}
		}
	}
}

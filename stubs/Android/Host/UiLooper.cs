// Stand-in for the Android main thread: one UI thread with its message queue (Looper) and a SynchronizationContext over it,
// plus what the host watches to tell that the app has settled (UI queue, thread pool, HTTP requests in flight).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.OS;

namespace Android.Host
{
	sealed class UiLooper : Looper
	{
		sealed class Message
		{
			internal long Due, Seq;
			internal Action Action;
			internal object Token;
		}

		readonly List<Message> queue = new List<Message>();
		readonly Thread thread;
		readonly Action<Exception> crashed;
		long seq;
		bool quit;

		internal UiLooper(Action<Exception> crashed)
		{
			this.crashed = crashed;
			thread = new Thread(Loop) { Name = "main", IsBackground = true };
			thread.Start();
		}

		// Messages run so far; the host compares it to see whether the UI thread was busy.
		internal long Executed { get; private set; }

		internal override bool IsCurrentThread => Thread.CurrentThread == thread;

		internal override void Post(Action action, long delayMillis, object token)
		{
			lock (queue)
			{
				var m = new Message { Due = SystemClock.UptimeMillis() + Math.Max(0, delayMillis), Seq = seq++, Action = action, Token = token };
				var at = queue.FindIndex(q => q.Due > m.Due);
				queue.Insert(at < 0 ? queue.Count : at, m);
				Monitor.PulseAll(queue);
			}
		}

		internal override void RemoveCallbacks(object token)
		{
			if (token != null)
				lock (queue)
					queue.RemoveAll(m => Equals(m.Token, token));
		}

		// True while a message is due now or within the given time.
		internal bool HasWork(long withinMillis)
		{
			lock (queue)
				return queue.Count > 0 && queue[0].Due <= SystemClock.UptimeMillis() + withinMillis;
		}

		// Runs the function on the UI thread and waits for it; its exception is thrown here.
		internal T Invoke<T>(Func<T> func)
		{
			if (IsCurrentThread)
				return func();
			T result = default(T);
			ExceptionDispatchInfo error = null;
			using (var done = new ManualResetEventSlim())
			{
				Post(() =>
				{
					try { result = func(); }
					catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
					finally { done.Set(); }
				}, 0, null);
				done.Wait();
			}
			error?.Throw();
			return result;
		}

		internal void Quit()
		{
			lock (queue)
			{
				quit = true;
				Monitor.PulseAll(queue);
			}
			if (!IsCurrentThread)
				thread.Join();
		}

		void Loop()
		{
			SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext(this));
			while (true)
			{
				Message next;
				lock (queue)
				{
					while (!quit && (queue.Count == 0 || queue[0].Due > SystemClock.UptimeMillis()))
						Monitor.Wait(queue, queue.Count == 0 ? Timeout.Infinite : (int)Math.Max(1, queue[0].Due - SystemClock.UptimeMillis()));
					if (quit)
						return;
					next = queue[0];
					queue.RemoveAt(0);
				}
				try
				{
					next.Action();
				}
				catch (Exception e)
				{
					crashed(e);
				}
				Executed++;
			}
		}

		sealed class UiSynchronizationContext : SynchronizationContext
		{
			readonly UiLooper looper;

			internal UiSynchronizationContext(UiLooper looper) => this.looper = looper;

			public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state), 0, null);

			public override void Send(SendOrPostCallback d, object state) => looper.Invoke(() => { d(state); return 0; });

			public override SynchronizationContext CreateCopy() => this;
		}
	}

	// Counts the HTTP requests in flight from the events HttpClient writes to its diagnostic listener; while the device is
	// offline a request fails as it starts, as one does on a phone without a network.
	sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
	{
		static HttpWatch instance;
		int inFlight;

		internal static HttpWatch Instance
		{
			get
			{
				lock (typeof(HttpWatch))
				{
					if (instance == null)
						DiagnosticListener.AllListeners.Subscribe(instance = new HttpWatch());
					return instance;
				}
			}
		}

		internal int InFlight => Volatile.Read(ref inFlight);

		public void OnNext(DiagnosticListener listener)
		{
			if (listener.Name == "HttpHandlerDiagnosticListener")
				listener.Subscribe(this);
		}

		public void OnNext(KeyValuePair<string, object> e)
		{
			if (e.Key == "System.Net.Http.HttpRequestOut.Start" && !Android.Net.ConnectivityManager.Online)
				throw new System.Net.Http.HttpRequestException("Network is unreachable", new System.Net.Sockets.SocketException((int)System.Net.Sockets.SocketError.NetworkUnreachable));
			if (e.Key == "System.Net.Http.HttpRequestOut.Start")
				Interlocked.Increment(ref inFlight);
			else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
				Interlocked.Decrement(ref inFlight);
		}

		public void OnCompleted() { }

		public void OnError(Exception error) { }
	}
}

// Stand-in for the Android phone itself: its storage folder, its main (UI) thread with the message loop
// that Android's Looper runs, and the system's part in starting an app: it finds the activity marked
// MainLauncher, creates it and runs its lifecycle. Its screen and touch are in Screen.cs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

using Android.App;

namespace StandIn
{
    public sealed class Phone : SynchronizationContext, IDisposable
    {
        public static new Phone Current { get; private set; }

        public string Storage { get; }

        public Screen Screen { get; }

        // Where the screen is printed.
        public TextWriter Output { get; set; } = Console.Out;

        // What the phone showed besides its pages: opened links, analytics, crashes.
        public List<string> Notices { get; } = new List<string>();

        public Activity Activity { get; private set; }

        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly Thread _mainThread;

        public Phone(string storage = null)
        {
            Storage = storage ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "readit-phone");
            Directory.CreateDirectory(Storage);
            Current = this;
            Screen = new Screen(this);
            _mainThread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _mainThread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == _mainThread;

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var work in _queue.GetConsumingEnumerable())
            {
                try
                {
                    work();
                    Screen.Refresh();
                }
                catch (Exception e)
                {
                    Show("CRASH " + e);
                }
            }
        }

        // Once the phone is off, messages are dropped.
        public override void Post(SendOrPostCallback d, object state)
        {
            try
            {
                _queue.Add(() => d(state));
            }
            catch (InvalidOperationException)
            {
            }
        }

        public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));

        // Runs on the main thread and waits for it.
        public T Run<T>(Func<T> work)
        {
            if (IsMainThread)
                return work();
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try { result = work(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }, null);
                done.Wait();
            }
            if (error != null)
                throw error;
            return result;
        }

        public void Run(Action work) => Run(() => { work(); return 0; });

        public void Show(string notice)
        {
            Notices.Add(notice);
            Output.WriteLine(notice);
        }

        // The launcher's tap on the app's icon.
        public void Start()
        {
            var installed = Directory.GetFiles(AppContext.BaseDirectory, "*.dll").Select(Assembly.LoadFrom);
            var type = AppDomain.CurrentDomain.GetAssemblies().Concat(installed)
                .Where(a => a.GetReferencedAssemblies().Any(n => n.Name == typeof(Activity).Assembly.GetName().Name))
                .SelectMany(a => a.GetTypes())
                .First(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Run(() =>
            {
                Activity = (Activity)Activator.CreateInstance(type);
                Activity.PerformCreate(null);
                Activity.PerformStart();
            });
        }

        public void Dispose()
        {
            _queue.CompleteAdding();
            _mainThread.Join();
        }
    }
}

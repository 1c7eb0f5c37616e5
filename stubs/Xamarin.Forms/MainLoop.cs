// Stand-in for Xamarin.Forms (not available here): Device, the main thread loop the host runs, timers and animations.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    #region Device

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";

        public static IPlatformServices PlatformServices { get; set; } = MainLoop.Current;
        public static string RuntimePlatform => PlatformServices.RuntimePlatform;
        public static TargetIdiom Idiom { get; set; } = TargetIdiom.Phone;

        /// <summary>
        /// Here this call and StartTimer only queue work on MainLoop.Current, which runs it only
        /// while the host is inside one of its Run methods. In Xamarin.Forms the platform's UI
        /// thread runs such work by itself.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action) => PlatformServices.BeginInvokeOnMainThread(action);

        public static void StartTimer(TimeSpan interval, Func<bool> callback) => PlatformServices.StartTimer(interval, callback);
    }

    #endregion


    #region Animation

    public static class AnimationExtensions
    {
        /// <summary>
        /// The name and the element are ignored, so starting an animation does not stop one already
        /// running under the same name on the same element, as Xamarin.Forms does. Progress is
        /// measured from the first timer tick, not from this call.
        /// </summary>
        public static void Animate(this IAnimatable self, string name, Action<double> callback, uint rate = 16, uint length = 250,
            Easing easing = null, Action<double, bool> finished = null, Func<bool> repeat = null)
        {
            easing = easing ?? Easing.Linear;
            Stopwatch clock = null;
            Device.StartTimer(TimeSpan.FromMilliseconds(Math.Max(rate, 1)), () =>
            {
                clock = clock ?? Stopwatch.StartNew();
                double t = length == 0 ? 1 : Math.Min(1, clock.Elapsed.TotalMilliseconds / length);
                callback(easing.Ease(t));
                if (t < 1)
                {
                    return true;
                }
                finished?.Invoke(easing.Ease(1), false);
                if (repeat != null && repeat())
                {
                    clock = null;
                    return true;
                }
                return false;
            });
        }
    }

    #endregion
}

namespace Xamarin.Forms.Internals
{
    public interface IPlatformServices
    {
        string RuntimePlatform { get; }
        void BeginInvokeOnMainThread(Action action);
        void StartTimer(TimeSpan interval, Func<bool> callback);
    }

    public class MainLoop : IPlatformServices
    {
        #region Private types

        class LoopTimer
        {
            public TimeSpan Due;
            public TimeSpan Interval;
            public Func<bool> Callback;
        }

        class LoopContext : SynchronizationContext
        {
            readonly MainLoop _loop;

            public LoopContext(MainLoop loop)
            {
                _loop = loop;
            }

            public override void Post(SendOrPostCallback d, object state) => _loop.BeginInvokeOnMainThread(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }

        #endregion


        #region Private variables

        static readonly TimeSpan IdleTime = TimeSpan.FromMilliseconds(500);

        readonly Queue<Action> _queue = new Queue<Action>();
        readonly List<LoopTimer> _timers = new List<LoopTimer>();
        readonly AutoResetEvent _signal = new AutoResetEvent(false);
        readonly Stopwatch _clock = Stopwatch.StartNew();
        readonly LoopContext _context;

        #endregion


        public MainLoop()
        {
            _context = new LoopContext(this);
        }

        public static MainLoop Current { get; } = new MainLoop();

        public string RuntimePlatform => string.Empty;



        #region Posting

        public void BeginInvokeOnMainThread(Action action)
        {
            lock (_queue)
            {
                _queue.Enqueue(action);
            }
            _signal.Set();
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (_queue)
            {
                _timers.Add(new LoopTimer { Due = _clock.Elapsed + interval, Interval = interval, Callback = callback });
            }
            _signal.Set();
        }

        #endregion


        #region Running

        public void RunUntilIdle()
        {
            Run((sinceWork, sinceStart) => sinceWork >= IdleTime);
        }

        public void RunFor(TimeSpan time)
        {
            Run((sinceWork, sinceStart) => sinceStart >= time);
        }

        public bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            bool met = false;
            Run((sinceWork, sinceStart) => (met = condition()) || sinceStart >= timeout);
            return met;
        }

        void Run(Func<TimeSpan, TimeSpan, bool> done)
        {
            SynchronizationContext oldContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(_context);
            try
            {
                TimeSpan start = _clock.Elapsed;
                TimeSpan lastWork = start;
                while (true)
                {
                    int step = Step(out TimeSpan wait);
                    TimeSpan now = _clock.Elapsed;
                    if (step == 2)
                    {
                        lastWork = now;
                    }
                    if (done(now - lastWork, now - start))
                    {
                        return;
                    }
                    if (step == 0)
                    {
                        _signal.WaitOne(wait < TimeSpan.FromMilliseconds(20) ? wait : TimeSpan.FromMilliseconds(20));
                    }
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(oldContext);
            }
        }

        // 0: nothing to do (wait tells how long until the next timer), 1: a repeating timer ticked, 2: work was done.
        int Step(out TimeSpan wait)
        {
            Action action = null;
            LoopTimer timer = null;
            wait = TimeSpan.FromMilliseconds(20);
            lock (_queue)
            {
                if (_queue.Count > 0)
                {
                    action = _queue.Dequeue();
                }
                else if (_timers.Count > 0)
                {
                    timer = _timers.OrderBy(t => t.Due).First();
                    wait = timer.Due - _clock.Elapsed;
                    if (wait > TimeSpan.Zero)
                    {
                        return 0;
                    }
                    _timers.Remove(timer);
                }
            }
            if (action != null)
            {
                action();
                return 2;
            }
            if (timer == null)
            {
                return 0;
            }
            if (timer.Callback())
            {
                timer.Due = _clock.Elapsed + timer.Interval;
                lock (_queue)
                {
                    _timers.Add(timer);
                }
                return 1;
            }
            return 2;
        }

        #endregion
    }
}

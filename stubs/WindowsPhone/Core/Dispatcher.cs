// Stand-in for the phone's UI dispatcher (System.Windows.Threading): one queue for the whole process with its own
// clock. The host or a test runs it for a span of that clock; timers fire when the clock passes their due time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace System.Windows.Threading
{
    public partial class Dispatcher
    {
        internal static Dispatcher Current = new Dispatcher();

        /// <summary>Real milliseconds the dispatcher waits for work posted from other threads before moving its clock.</summary>
        public static int QuietWait = 150;

        private readonly object m_gate = new object();
        private readonly Queue<Action> m_queue = new Queue<Action>();
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();
        internal TimeSpan Now;

        public DispatcherOperation BeginInvoke(Action a)
        {
            lock (m_gate)
            {
                m_queue.Enqueue(a);
                Monitor.PulseAll(m_gate);
            }
            return new DispatcherOperation();
        }

        internal void Run(TimeSpan span)
        {
            var end = Now + span;
            bool active = true;
            while (true)
            {
                Action next = null;
                lock (m_gate)
                {
                    if (m_queue.Count == 0 && active)
                    {
                        Monitor.Wait(m_gate, QuietWait);
                        active = false;
                    }
                    if (m_queue.Count > 0) next = m_queue.Dequeue();
                }
                if (next != null)
                {
                    Invoke(next);
                    active = true;
                    continue;
                }
                var timer = Timers.Where(t => t.IsEnabled && t.Due <= end).OrderBy(t => t.Due).ThenBy(t => t.Order).FirstOrDefault();
                if (timer == null)
                {
                    Now = end;
                    return;
                }
                if (timer.Due > Now) Now = timer.Due;
                Invoke(timer.Fire);
                active = true;
            }
        }

        private static void Invoke(Action a)
        {
            try
            {
                a();
            }
            catch
            {
                Application.RaiseUnhandled();
                throw;
            }
        }
    }

    public class DispatcherOperation
    {
    }

    public partial class DispatcherTimer
    {
        private static long s_order;
        internal TimeSpan Due;
        internal long Order;

        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }
        public event EventHandler Tick;

        /// <summary>The time between ticks; a zero interval ticks on the next millisecond of the clock.</summary>
        private TimeSpan Period { get { return Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(1); } }

        public void Start()
        {
            var dispatcher = Dispatcher.Current;
            IsEnabled = true;
            Due = dispatcher.Now + Period;
            Order = Interlocked.Increment(ref s_order);
            if (!dispatcher.Timers.Contains(this)) dispatcher.Timers.Add(this);
        }

        public void Stop()
        {
            IsEnabled = false;
            Dispatcher.Current.Timers.Remove(this);
        }

        internal void Fire()
        {
            Due = Dispatcher.Current.Now + Period;
            if (Tick != null) Tick(this, EventArgs.Empty);
        }
    }
}

namespace System.Windows
{
    public partial class Deployment : DependencyObject
    {
        public static Deployment Current { get; } = new Deployment();
    }
}

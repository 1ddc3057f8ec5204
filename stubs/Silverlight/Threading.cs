// Stand-in of the Silverlight host: the UI thread's dispatcher and its clock-driven timers.
using System;
using System.Collections.Generic;

namespace System.Windows.Threading
{
    /// <summary>
    /// The work queue of the one UI thread; the host's loop runs it.
    /// </summary>
    public class Dispatcher
    {
        private Queue<Action> _queue = new Queue<Action>();
        internal readonly object Gate = new object();

        /// <summary>
        /// Returns nothing here, unlike Silverlight, whose BeginInvoke gives back a
        /// DispatcherOperation and also takes a Delegate with arguments.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            lock (Gate)
            {
                _queue.Enqueue(a);
            }
        }

        internal Action Dequeue()
        {
            lock (Gate)
            {
                if (_queue.Count == 0)
                {
                    return null;
                }
                return _queue.Dequeue();
            }
        }

        internal void Clear()
        {
            lock (Gate)
            {
                _queue.Clear();
            }
        }
    }

    public class DispatcherTimer
    {
        internal DateTime Due;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            Due = DateTime.UtcNow + Interval;
            if (!SilverlightHost.Timers.Contains(this))
            {
                SilverlightHost.Timers.Add(this);
            }
        }

        public void Stop()
        {
            SilverlightHost.Timers.Remove(this);
        }

        internal void RaiseTick()
        {
            Due = DateTime.UtcNow + Interval;
            if (Tick != null)
            {
                Tick(this, EventArgs.Empty);
            }
        }
    }
}

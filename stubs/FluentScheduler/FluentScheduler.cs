// Stand-in for FluentScheduler, which the package registry does not serve. It implements only the
// members this project calls (TELVOVIO.OpenCloudPrint.FluentScheduler/*.cs), and works on
// System.Threading.Timer: each added job gets its own timer, which runs it at once when ToRunNow was
// asked and then every interval, skipping a run while the previous one is still going when
// NonReentrant was asked. A job's exception is traced and does not stop its timer.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace FluentScheduler
{
    public interface IJob
    {
        void Execute();
    }

    public class Schedule
    {
        // Length of one "minute"; a test may shorten it through reflection.
        internal static TimeSpan Minute = TimeSpan.FromMinutes(1);

        private readonly Action _job;
        private bool _nonReentrant;
        private bool _runNow;
        private int _running;
        private Timer _timer;

        internal Schedule(Action job) { _job = job; }

        internal string Name { get; private set; }
        internal TimeSpan? Interval { get; set; }

        public Schedule WithName(string name) { Name = name; return this; }
        public Schedule NonReentrant() { _nonReentrant = true; return this; }
        public Schedule ToRunNow() { _runNow = true; return this; }
        public TimeUnit AndEvery(int interval) => new TimeUnit(this, interval);

        internal void Start()
        {
            if (_timer != null || (!_runNow && Interval == null)) return;
            var period = Interval ?? Timeout.InfiniteTimeSpan;
            _timer = new Timer(_ => Run(), null, _runNow ? TimeSpan.Zero : period, period);
        }

        internal void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        private void Run()
        {
            if (_nonReentrant && Interlocked.CompareExchange(ref _running, 1, 0) != 0) return;
            try { _job(); }
            catch (Exception e) { Trace.TraceError("FluentScheduler: job '{0}' failed: {1}", Name, e); }
            finally { if (_nonReentrant) Volatile.Write(ref _running, 0); }
        }
    }

    public sealed class TimeUnit
    {
        private readonly Schedule _schedule;
        private readonly int _count;

        internal TimeUnit(Schedule schedule, int count) { _schedule = schedule; _count = count; }

        public void Minutes()
        {
            if (_count < 1) throw new ArgumentOutOfRangeException("interval", _count, "The interval must be at least 1.");
            _schedule.Interval = TimeSpan.FromTicks(Schedule.Minute.Ticks * _count);
        }
    }

    /// <summary>Collects schedules for jobs of a type; a new instance of the type runs each time.</summary>
    public class Registry
    {
        private bool _nonReentrant;
        internal readonly List<Schedule> Schedules = new List<Schedule>();

        public void NonReentrantAsDefault() { _nonReentrant = true; }

        public Schedule Schedule<T>() where T : IJob
        {
            var schedule = new Schedule(() => ((IJob)Activator.CreateInstance(typeof(T))).Execute());
            if (_nonReentrant) schedule.NonReentrant();
            Schedules.Add(schedule);
            return schedule;
        }
    }

    public static class JobManager
    {
        private static readonly object Gate = new object();
        private static readonly List<Schedule> Jobs = new List<Schedule>();
        private static bool _stopped;

        /// <summary>Starts the manager again after Stop, with the jobs it still holds.</summary>
        public static void Initialize()
        {
            lock (Gate)
            {
                _stopped = false;
                foreach (var job in Jobs) job.Start();
            }
        }

        public static void AddJob(IJob job, Action<Schedule> schedule)
        {
            if (job == null) throw new ArgumentNullException(nameof(job));
            AddJob(job.Execute, schedule);
        }

        public static void AddJob(Action job, Action<Schedule> schedule)
        {
            if (job == null) throw new ArgumentNullException(nameof(job));
            if (schedule == null) throw new ArgumentNullException(nameof(schedule));
            var s = new Schedule(job);
            schedule(s);
            lock (Gate)
            {
                Jobs.Add(s);
                if (!_stopped) s.Start();
            }
        }

        public static void RemoveJob(string name)
        {
            lock (Gate)
            {
                foreach (var job in Jobs.FindAll(j => j.Name == name)) job.Stop();
                Jobs.RemoveAll(j => j.Name == name);
            }
        }

        public static void RemoveAllJobs()
        {
            lock (Gate)
            {
                foreach (var job in Jobs) job.Stop();
                Jobs.Clear();
            }
        }

        /// <summary>Stops every timer; a run already going finishes.</summary>
        public static void Stop()
        {
            lock (Gate)
            {
                _stopped = true;
                foreach (var job in Jobs) job.Stop();
            }
        }
    }
}

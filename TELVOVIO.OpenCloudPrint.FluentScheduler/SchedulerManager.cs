/*
 * Wraps FluentScheduler's JobManager with static calls that reset it and register, replace or stop
 * named jobs. Each job registered here is non-reentrant and runs once when it is added, then every
 * given number of minutes.
 */
using System;
using System.Configuration;
using FluentScheduler;

namespace TELVOVIO.OpenCloudPrint.FluentScheduler
{
    public static class SchedulerManager
    {
        public static void Start()
        {
        }

        /// <summary>
        /// Removes all registered jobs before initializing, so calling this again starts from an
        /// empty schedule.
        /// </summary>
        public static void Initialize()
        {
            JobManager.RemoveAllJobs();
            JobManager.Initialize();
        }

        public static void StartRefreshCacheScheduler()
        {
            JobManager.AddJob(new RefreshCacheScheduler(), s => s.WithName("RefreshCache").NonReentrant().ToRunNow().AndEvery(300).Minutes());
        }

        public static void StartTemplateScheduler()
        {
            // The interval setting is read and converted when the job is added, so a later change
            // to it takes effect only at the next registration.
            JobManager.AddJob(new GetTemplateScheduler(), s => s.WithName("GetTemplate").NonReentrant().ToRunNow().AndEvery(Convert.ToInt32(ConfigurationManager.AppSettings["GetTemplateTimeInterval"])).Minutes());
        }

        public static void StartHeartbeatScheduler(int interval)
        {
            JobManager.AddJob(new HeartBeatScheduler(), s => s.WithName("Heartbeat").NonReentrant().ToRunNow().AndEvery(interval).Minutes());
        }
        public static void StatuAutoUpdateDetectScheduler()
        {
        }

        /// <summary>
        /// Both AddJob overloads use the single name "job", so each call replaces the job added by
        /// the previous call.
        /// </summary>
        public static void AddJob(IJob job,int interval)
        {
            JobManager.RemoveJob("job");
            JobManager.AddJob(job, s => s.WithName("job").NonReentrant().ToRunNow().AndEvery(interval).Minutes());
        }
        public static void AddJob(Action job, Action<Schedule> schedule)
        {
            JobManager.RemoveJob("job");
            JobManager.AddJob(job, schedule);
        }

        public static void StopJob(string jobName)
        {
            JobManager.RemoveJob(jobName);
        }

        public static void Stop()
        {
            JobManager.Stop();
        }
    }
}

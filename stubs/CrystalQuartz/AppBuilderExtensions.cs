// Stand-in for CrystalQuartz.Owin, which the registry does not serve, implementing only the member
// this project calls. It works on the served Quartz 3.x package (IScheduler) through the Owin
// stand-in's handler hook: at "<host path>/quartz" it serves a plain HTML page listing the
// scheduler's jobs (group, name, type) and their triggers (state, previous and next fire time).
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Owin;
using Quartz;
using Quartz.Impl.Matchers;

namespace CrystalQuartz.Owin
{
    /// <summary>
    /// This stub is read-only and serves only this one page. CrystalQuartz's panel also pauses,
    /// resumes and triggers jobs, and it serves its own scripts and styles.
    /// </summary>
    public static class AppBuilderExtensions
    {
        /// <summary>Serves the dashboard at "quartz" under the host's address. schedulerProvider is
        /// called on each request, so it always shows the scheduler it returns at that moment.</summary>
        public static void UseCrystalQuartz(this IAppBuilder app, Func<IScheduler> schedulerProvider)
        {
            if (app == null) throw new ArgumentNullException(nameof(app));
            if (schedulerProvider == null) throw new ArgumentNullException(nameof(schedulerProvider));
            string page = app.PathBase + "/quartz";
            app.Use(async context =>
            {
                string path = context.Request.Url.AbsolutePath.TrimEnd('/');
                if (!path.Equals(page, StringComparison.OrdinalIgnoreCase)
                    && !path.Equals(page + "/index.html", StringComparison.OrdinalIgnoreCase))
                    return false;

                IScheduler scheduler = schedulerProvider();
                string html = scheduler == null
                    ? Page("Quartz scheduler", "<p>No scheduler is available.</p>")
                    : await RenderAsync(scheduler).ConfigureAwait(false);
                byte[] body = Encoding.UTF8.GetBytes(html);
                context.Response.StatusCode = scheduler == null ? 503 : 200;
                context.Response.ContentType = "text/html; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                await context.Response.OutputStream.WriteAsync(body, 0, body.Length).ConfigureAwait(false);
                return true;
            });
        }

        private static async Task<string> RenderAsync(IScheduler scheduler)
        {
            SchedulerMetaData meta = await scheduler.GetMetaData().ConfigureAwait(false);
            string state = meta.Shutdown ? "shut down" : meta.InStandbyMode ? "standby" : meta.Started ? "started" : "not started";
            var html = new StringBuilder();
            html.Append("<p>Scheduler <b>").Append(Encode(meta.SchedulerName)).Append("</b> (")
                .Append(Encode(meta.SchedulerInstanceId)).Append("): ").Append(state)
                .Append(", running since ").Append(Time(meta.RunningSince))
                .Append(", jobs executed: ").Append(meta.NumberOfJobsExecuted).Append("</p>\n");
            if (meta.Shutdown)
                return Page("Quartz scheduler " + meta.SchedulerName, html.ToString());

            var groups = await scheduler.GetJobGroupNames().ConfigureAwait(false);
            if (groups.Count == 0)
                html.Append("<p>No jobs are scheduled.</p>\n");
            foreach (string group in groups.OrderBy(g => g, StringComparer.Ordinal))
            {
                html.Append("<h2>Group ").Append(Encode(group)).Append("</h2>\n<table border=\"1\" cellpadding=\"4\">\n")
                    .Append("<tr><th>Job</th><th>Type</th><th>Description</th><th>Trigger</th><th>State</th>")
                    .Append("<th>Previous fire</th><th>Next fire</th></tr>\n");
                var keys = await scheduler.GetJobKeys(GroupMatcher<JobKey>.GroupEquals(group)).ConfigureAwait(false);
                foreach (JobKey key in keys.OrderBy(k => k.Name, StringComparer.Ordinal))
                {
                    IJobDetail job = await scheduler.GetJobDetail(key).ConfigureAwait(false);
                    if (job == null) continue; // deleted while the page was being built
                    string jobCells = "<td>" + Encode(key.Name) + "</td><td>" + Encode(job.JobType.FullName)
                        + "</td><td>" + Encode(job.Description) + "</td>";
                    var triggers = await scheduler.GetTriggersOfJob(key).ConfigureAwait(false);
                    if (triggers.Count == 0)
                        html.Append("<tr>").Append(jobCells).Append("<td colspan=\"4\">no triggers</td></tr>\n");
                    foreach (ITrigger trigger in triggers)
                    {
                        TriggerState triggerState = await scheduler.GetTriggerState(trigger.Key).ConfigureAwait(false);
                        html.Append("<tr>").Append(jobCells)
                            .Append("<td>").Append(Encode(trigger.Key.ToString())).Append("</td>")
                            .Append("<td>").Append(triggerState).Append("</td>")
                            .Append("<td>").Append(Time(trigger.GetPreviousFireTimeUtc())).Append("</td>")
                            .Append("<td>").Append(Time(trigger.GetNextFireTimeUtc())).Append("</td></tr>\n");
                    }
                }
                html.Append("</table>\n");
            }
            return Page("Quartz scheduler " + meta.SchedulerName, html.ToString());
        }

        private static string Page(string title, string body) =>
            "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>" + Encode(title) + "</title></head><body>\n<h1>"
            + Encode(title) + "</h1>\n" + body + "</body></html>\n";

        private static string Time(DateTimeOffset? time) =>
            time.HasValue ? time.Value.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss zzz") : "never";

        private static string Encode(string text) => WebUtility.HtmlEncode(text ?? "");
    }
}

/*
 * A FluentScheduler registry that makes its jobs non-reentrant by default. It runs
 * GetTemplateScheduler at once and then every GetTemplateTimeInterval minutes, taken from the app
 * settings.
 */
using FluentScheduler;
using System;
using System.Configuration;

namespace TELVOVIO.OpenCloudPrint.FluentScheduler
{
    public class GetTemplateSchedulerFactory : Registry
    {
        public GetTemplateSchedulerFactory()
        {
            NonReentrantAsDefault();
            Schedule<GetTemplateScheduler>().ToRunNow().AndEvery(Convert.ToInt32(ConfigurationManager.AppSettings["GetTemplateTimeInterval"])).Minutes();
        }
    }
}

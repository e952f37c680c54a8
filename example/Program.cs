/*
 * Starts the process-wide QuartzExtended scheduler with a listener that prints each job about to
 * run. It schedules a report job under two cron triggers and prints lookups of that job. It then
 * runs a second job through QTaskActions for five seconds, removes it and stops the scheduler.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Quartz;
using QTaskScheduler;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            QJobListener listener = new QJobListener();
            listener.NewTriggerReceived += context => Console.WriteLine("NewTriggerReceived: {0}", context.JobDetail.Name);
            QuartzExtended scheduler = QuartzExtended.Instance;
            scheduler.StartSchedular(listener, TimeSpan.Zero);

            // Quartz cron starts with seconds, so the first trigger fires every 3 seconds and the
            // second at 02:00:00 each day.
            scheduler.ScheduleJob(new JobDetail("report", "reports", typeof(QTask)), new Trigger[]
            {
                new CronTrigger("every3s", "reports", "report", "reports", "*/3 * * * * ?"),
                new CronTrigger("nightly", "reports", "report", "reports", "0 0 2 * * ?")
            });
            // REPORT differs from report only in case; the tests expect such a lookup to match.
            Console.WriteLine("IsJobExists(\"REPORT\"): {0}", scheduler.IsJobExists("REPORT", "reports"));
            foreach (JobDetail detail in scheduler.GetAllTasks("reports"))
                Console.WriteLine("Task: {0}.{1}", detail.Group, detail.Name);
            foreach (KeyValuePair<string, DateTime> next in scheduler.GetAllJobsNextScanTime("reports"))
                Console.WriteLine("Next run of {0} (local): {1}", next.Key, next.Value);
            Console.WriteLine("Next run of report (UTC): {0}", scheduler.GetJobsNextScanTime("report", "reports"));

            QTaskActions actions = new QTaskActions();
            JobDetail sweep = new JobDetail("sweep", "test", typeof(QTask));
            actions.ScheduleJob(sweep, "any", new Trigger[] { new CronTrigger("s1", "test", "sweep", "test", "*/2 * * * * ?") });
            Thread.Sleep(5000);
            actions.RemoveJob(sweep);
            scheduler.StopSchedular(true);
        }
    }
}

/*
 * Exercises the process-wide QuartzExtended scheduler and QTaskActions: job replacement, lookups
 * by name and group, next fire times, listener output order, and stopping then starting again.
 * Jobs that must stay idle get a trigger set for 2099, and jobs that must fire get an every-second
 * trigger. Runs blocks until the shared listener reports the named job.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;

using Quartz;
using Xunit;

namespace QTaskScheduler.Tests
{
    /// <summary>
    /// QuartzExtended.Instance is one per process, so its tests stand in this one class, which runs
    /// them one at a time; each starts it with the same listener, and only the first start counts.
    /// </summary>
    public class QuartzExtendedTests
    {
        static readonly QJobListener Listener = new QJobListener();
        readonly QuartzExtended scheduler = QuartzExtended.Instance;

        public QuartzExtendedTests()
        {
            // xUnit makes a new instance per test, so this runs before each one; once the
            // scheduler is running it changes nothing.
            scheduler.StartSchedular(Listener, TimeSpan.Zero);
        }

        [Fact]
        public void SecondStartChangesNothing()
        {
            IScheduler first = scheduler.Scheduler;
            // A new listener and a one-hour delay would show if this start took effect; getting
            // the same IScheduler shows that it did not.
            scheduler.StartSchedular(new QJobListener(), TimeSpan.FromHours(1));
            Assert.Same(first, scheduler.Scheduler);
        }

        [Fact]
        public void ScheduleJobReplacesTheJobWithItsTriggers()
        {
            Schedule("job", "replaced", Cron("a", "job", "replaced"), Cron("b", "job", "replaced"));
            // Same name and group with one trigger, so triggers a and b must go with the replaced
            // job, leaving only c.
            Schedule("job", "replaced", Cron("c", "job", "replaced"));
            Assert.Single(scheduler.Scheduler.GetTriggersOfJob("job", "replaced"));
        }

        [Fact]
        public void IsJobExistsIgnoresCaseWithinTheGroup()
        {
            Schedule("job", "exists");
            Assert.True(scheduler.IsJobExists("JOB", "exists"));
            Assert.False(scheduler.IsJobExists("job", "other"));
            Assert.False(scheduler.IsJobExists("missing", "exists"));
        }

        [Fact]
        public void GetAllTasksListsTheGroup()
        {
            Schedule("job", "listed");
            Assert.Equal("job", scheduler.GetAllTasks("listed").Single().Name);
        }

        [Fact]
        public void NextScanTimesAreLocalForTheGroupAndUtcOrNullForOneJob()
        {
            Schedule("job", "times", Cron("t", "job", "times"));
            Schedule("bare", "times");
            var all = scheduler.GetAllJobsNextScanTime("times");
            DateTime? next = scheduler.GetJobsNextScanTime("job", "times");
            // bare has no trigger and is left out of the map; job's cron time is read as local
            // time, so it comes back as exactly 1 January 2099 00:00 local.
            Assert.Equal(new DateTime(2099, 1, 1, 0, 0, 0), all.Single().Value);
            Assert.Equal(DateTimeKind.Local, all["job"].Kind);
            Assert.Equal(DateTimeKind.Utc, next.Value.Kind);
            // The one-job lookup is the same instant in UTC: at UTC+2, for example, 00:00 local on
            // 1 January 2099 is 22:00 UTC on 31 December 2098.
            Assert.Equal(all["job"].ToUniversalTime(), next);
            Assert.Null(scheduler.GetJobsNextScanTime("bare", "times"));
        }

        [Fact]
        public void QTaskActionsSchedulesEveryTriggerAgainAfterRemovalWithCounterZero()
        {
            QTaskActions actions = new QTaskActions();
            JobDetail sweep = new JobDetail("sweep", "test", typeof(QTask));
            // s1 fires every second so the job runs soon; s2 fires at 10:15 on the last day of
            // each month and only adds to the trigger count.
            Trigger[] triggers = { Cron("s1", "sweep", "test", "* * * * * ?"), Cron("s2", "sweep", "test", "0 15 10 L * ?") };
            actions.ScheduleJob(sweep, "any", triggers);
            Assert.Equal(2, scheduler.Scheduler.GetTriggersOfJob("sweep", "test").Length);
            Assert.True(Runs("sweep"));
            actions.RemoveJob(sweep);
            // A nonzero counter left on the same JobDetail must be reset to 0 when that detail is
            // scheduled again.
            sweep.JobDataMap["Counter"] = 5;
            actions.ScheduleJob(sweep, "any", triggers);
            Assert.Equal(0, sweep.JobDataMap["Counter"]);
            Assert.True(Runs("sweep"));
        }

        [Fact]
        public void RemoveJobDeletesFromTheDetailsGroup()
        {
            QTaskActions actions = new QTaskActions();
            JobDetail nightly = new JobDetail("same", "nightly", typeof(QTask));
            actions.ScheduleJob(nightly, "any", new Trigger[] { Cron("n", "same", "nightly") });
            actions.ScheduleJob(new JobDetail("same", "test", typeof(QTask)), "any", new Trigger[] { Cron("t", "same", "test") });
            // Removal uses the detail's own group, so the job of the same name in group test
            // stays.
            actions.RemoveJob(nightly);
            Assert.False(scheduler.IsJobExists("same", "nightly"));
            Assert.True(scheduler.IsJobExists("same", "test"));
        }

        [Fact]
        public void ListenerPrintsStartedBeforeTheRunAndCompletedAfter()
        {
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            Schedule("heard", "runs", Cron("h", "heard", "runs", "* * * * * ?"));
            Assert.True(Runs("heard"));
            // The console's writer locks on itself while it writes.
            Func<string, int> at = line => { lock (Console.Out) return output.ToString().IndexOf("heard Trigger " + line); };
            // Completed is written last, so once it shows up the other two lines are already in
            // the buffer and their positions can be compared.
            Assert.True(SpinWait.SpinUntil(() => at("Completed") > 0, 10000));
            // The lower bound 0 also catches a missing line, for which IndexOf gives -1.
            Assert.InRange(at("started"), 0, at("Execute"));
            Assert.InRange(at("Execute"), 0, at("Completed"));
        }

        [Fact]
        public void StopWaitsForRunningJobsAndAStartAfterItWorks()
        {
            scheduler.ScheduleJob(new JobDetail("slow", "stop", typeof(SlowJob)), new Trigger[] { Cron("w", "slow", "stop", "* * * * * ?") });
            Assert.True(Runs("slow"));
            // Runs returned as slow was about to start its one-second sleep; a stop that waits for
            // running jobs returns only after Finished is set.
            scheduler.StopSchedular(true);
            Assert.True(SlowJob.Finished);
            scheduler.StartSchedular(Listener, TimeSpan.Zero);
            Schedule("again", "stop", Cron("a", "again", "stop", "* * * * * ?"));
            Assert.True(Runs("again"));
        }

        void Schedule(string jobName, string group, params Trigger[] triggers)
        {
            scheduler.ScheduleJob(new JobDetail(jobName, group, typeof(QTask)), triggers);
        }

        /// <summary>
        /// Trigger and job share one group; the default expression fires at 00:00:00 on 1 January
        /// 2099, so such jobs stay idle during a test.
        /// </summary>
        static Trigger Cron(string name, string jobName, string group, string expression = "0 0 0 1 1 ? 2099")
        {
            return new CronTrigger(name, group, jobName, group, expression);
        }

        // Waits, ten seconds at most, until the job named is about to run.
        static bool Runs(string jobName)
        {
            ManualResetEventSlim ran = new ManualResetEventSlim();
            QJobListener.NewTriggerReceivedEventHandler handler = context => { if (context.JobDetail.Name == jobName) ran.Set(); };
            Listener.NewTriggerReceived += handler;
            bool result = ran.Wait(TimeSpan.FromSeconds(10));
            // Removing the handler keeps it off the static listener in later tests.
            Listener.NewTriggerReceived -= handler;
            return result;
        }

        class SlowJob : IJob
        {
            /// <summary>
            /// Static because the scheduler creates its own instance of the job for each run.
            /// </summary>
            public static bool Finished;

            public void Execute(JobExecutionContext context)
            {
                Thread.Sleep(1000);
                Finished = true;
            }
        }
    }
}

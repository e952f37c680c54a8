// Stand-in for the Quartz.NET 1.x API that src/ was written against, which no registry here
// serves. It holds only the members that src/ and its callers use, and hands the work (storing
// jobs and triggers, cron, threads, listener calls) on to the served Quartz 3 package.
extern alias Quartz3;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Q = Quartz3::Quartz;

namespace Quartz
{
    public interface IJob
    {
        void Execute(JobExecutionContext context);
    }

    // Runs of a stateful job do not overlap.
    public interface IStatefulJob : IJob
    {
    }

    public interface IJobListener
    {
        string Name { get; }
        void JobToBeExecuted(JobExecutionContext context);
        void JobExecutionVetoed(JobExecutionContext context);
        void JobWasExecuted(JobExecutionContext context, JobExecutionException jobException);
    }

    /// <summary>
    /// Carries only the JobDetail; Quartz.NET 1.x's JobExecutionContext also gives the trigger, the
    /// scheduler, fire times and the merged data map.
    /// </summary>
    public class JobExecutionContext
    {
        public JobExecutionContext(JobDetail jobDetail) => JobDetail = jobDetail;

        public JobDetail JobDetail { get; }
    }

    public class JobExecutionException : Exception
    {
        public JobExecutionException(Exception cause) : base(cause.Message, cause)
        {
        }
    }

    public class JobDataMap : Dictionary<string, object>
    {
    }

    public class JobDetail
    {
        public JobDetail(string name, string group, Type jobType)
        {
            Name = name;
            Group = group;
            JobType = jobType;
            JobDataMap = new JobDataMap();
        }

        public string Name { get; }
        public string Group { get; }
        public Type JobType { get; }
        public JobDataMap JobDataMap { get; }
    }

    /// <summary>
    /// Gives only the next fire time; Quartz.NET 1.x's Trigger also exposes its name and group and
    /// its job's name and group.
    /// </summary>
    public abstract class Trigger
    {
        internal Q.ITrigger Served;

        public DateTime? GetNextFireTimeUtc() => Served.GetNextFireTimeUtc()?.UtcDateTime;
    }

    public class CronTrigger : Trigger
    {
        public CronTrigger(string name, string group, string jobName, string jobGroup, string cronExpression)
        {
            Served = Q.TriggerBuilder.Create().WithIdentity(name, group).ForJob(jobName, jobGroup)
                .WithSchedule(Q.CronScheduleBuilder.CronSchedule(cronExpression)).Build();
        }

        internal CronTrigger(Q.ITrigger served) => Served = served;
    }

    public interface IScheduler
    {
        void AddGlobalJobListener(IJobListener jobListener);
        void StartDelayed(TimeSpan delay);
        void Shutdown();
        void Shutdown(bool waitForJobsToComplete);
        void AddJob(JobDetail jobDetail, bool replace);
        bool DeleteJob(string jobName, string groupName);
        void PauseJob(string jobName, string groupName);
        void ResumeJob(string jobName, string groupName);
        void ScheduleJob(Trigger trigger);
        void ScheduleJob(JobDetail jobDetail, Trigger trigger);
        string[] GetJobNames(string groupName);
        JobDetail GetJobDetail(string jobName, string groupName);
        Trigger[] GetTriggersOfJob(string jobName, string groupName);
    }
}

namespace Quartz.Impl
{
    public class StdSchedulerFactory
    {
        public IScheduler GetScheduler() => new Scheduler(new Q.Impl.StdSchedulerFactory().GetScheduler().GetAwaiter().GetResult());
    }

    // Each JobDetail rides, the same object on every run, in the data map of the served job.
    class Scheduler : IScheduler
    {
        const string DetailKey = "JobDetail";
        readonly Q.IScheduler served;

        public Scheduler(Q.IScheduler served) => this.served = served;

        public void AddGlobalJobListener(IJobListener jobListener) => served.ListenerManager.AddJobListener(new Listener(jobListener));

        public void StartDelayed(TimeSpan delay) => Wait(served.StartDelayed(delay));

        public void Shutdown() => Wait(served.Shutdown());

        public void Shutdown(bool waitForJobsToComplete) => Wait(served.Shutdown(waitForJobsToComplete));

        public void AddJob(JobDetail jobDetail, bool replace) => Wait(served.AddJob(Serve(jobDetail), replace, true));

        public bool DeleteJob(string jobName, string groupName) => Get(served.DeleteJob(new Q.JobKey(jobName, groupName)));

        public void PauseJob(string jobName, string groupName) => Wait(served.PauseJob(new Q.JobKey(jobName, groupName)));

        public void ResumeJob(string jobName, string groupName) => Wait(served.ResumeJob(new Q.JobKey(jobName, groupName)));

        public void ScheduleJob(Trigger trigger) => Wait(served.ScheduleJob(trigger.Served));

        public void ScheduleJob(JobDetail jobDetail, Trigger trigger) => Wait(served.ScheduleJob(Serve(jobDetail), trigger.Served));

        public string[] GetJobNames(string groupName) => Get(served.GetJobKeys(Q.Impl.Matchers.GroupMatcher<Q.JobKey>.GroupEquals(groupName))).Select(key => key.Name).ToArray();

        public JobDetail GetJobDetail(string jobName, string groupName) => (JobDetail)Get(served.GetJobDetail(new Q.JobKey(jobName, groupName)))?.JobDataMap[DetailKey];

        /// <summary>
        /// Wraps every trigger as a CronTrigger, whatever kind it is; Quartz.NET 1.x returns each
        /// trigger as its own class.
        /// </summary>
        public Trigger[] GetTriggersOfJob(string jobName, string groupName) => Get(served.GetTriggersOfJob(new Q.JobKey(jobName, groupName))).Select(trigger => new CronTrigger(trigger)).ToArray();

        internal static JobExecutionContext Context(Q.IJobExecutionContext context) => new JobExecutionContext((JobDetail)context.JobDetail.JobDataMap[DetailKey]);

        static Q.IJobDetail Serve(JobDetail jobDetail)
        {
            Q.JobDataMap map = new Q.JobDataMap();
            map.Put(DetailKey, jobDetail);
            Type runner = typeof(IStatefulJob).IsAssignableFrom(jobDetail.JobType) ? typeof(StatefulRunner) : typeof(Runner);
            return Q.JobBuilder.Create(runner).WithIdentity(jobDetail.Name, jobDetail.Group).UsingJobData(map).Build();
        }

        static T Get<T>(Task<T> task) => task.GetAwaiter().GetResult();

        static void Wait(Task task) => task.GetAwaiter().GetResult();
    }

    // The served job that runs a new instance of the JobDetail's job type.
    class Runner : Q.IJob
    {
        public Task Execute(Q.IJobExecutionContext context)
        {
            JobExecutionContext run = Scheduler.Context(context);
            ((IJob)Activator.CreateInstance(run.JobDetail.JobType)).Execute(run);
            return Task.CompletedTask;
        }
    }

    [Q.DisallowConcurrentExecution]
    class StatefulRunner : Runner
    {
    }

    class Listener : Q.IJobListener
    {
        readonly IJobListener listener;

        public Listener(IJobListener listener) => this.listener = listener;

        public string Name => listener.Name;

        public Task JobToBeExecuted(Q.IJobExecutionContext context, CancellationToken cancellationToken)
        {
            listener.JobToBeExecuted(Scheduler.Context(context));
            return Task.CompletedTask;
        }

        public Task JobExecutionVetoed(Q.IJobExecutionContext context, CancellationToken cancellationToken)
        {
            listener.JobExecutionVetoed(Scheduler.Context(context));
            return Task.CompletedTask;
        }

        public Task JobWasExecuted(Q.IJobExecutionContext context, Q.JobExecutionException jobException, CancellationToken cancellationToken)
        {
            listener.JobWasExecuted(Scheduler.Context(context), jobException == null ? null : new JobExecutionException(jobException));
            return Task.CompletedTask;
        }
    }
}

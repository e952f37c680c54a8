/*
 * One process-wide Quartz scheduler is held behind a static instance, which wraps its start, stop
 * and job queries. StartSchedular must run first: it builds the scheduler through
 * StdSchedulerFactory, registers a global job listener and starts firing after a delay. The other
 * methods all use that scheduler. A lock and the Started flag pair each start with one stop. Jobs
 * are found by name within a group, and names are compared without regard to case.
 */
using System;
using System.Collections.Generic;
using Quartz;
using Quartz.Impl;
namespace QTaskScheduler
{
    public class QuartzExtended
    {
        /// <summary>
        /// Created as soon as the type is first used. The public constructor still allows further
        /// instances, each with its own scheduler and flag.
        /// </summary>
        private static QuartzExtended instance = new QuartzExtended();
        private object LockStart = new object();

        private IScheduler scheduler;
        private bool Started;
        private StdSchedulerFactory scheduleFactory;

        public QuartzExtended()
        {
        }

        public static QuartzExtended Instance
        {
            get
            {
                return instance;
            }
        }
        public IScheduler Scheduler
        {
            get
            {
                return this.scheduler;
            }
            set
            {
                this.scheduler = value;
            }
        }

        public void StartSchedular(IJobListener NJobListener, TimeSpan Delay)
        {
            // The lock and Started flag make only the first call create the scheduler and register
            // the listener; later calls do nothing until StopSchedular, even with another listener or delay.
            lock (LockStart)
            {
                if (!this.Started)
                {
                    this.AddListener(NJobListener);
                    // No trigger fires until Delay has passed from this call.
                    this.scheduler.StartDelayed(Delay);
                    this.Started = true;
                }
            }
        }

        public void StopSchedular(bool WaitforComplet)
        {
            lock (LockStart)
            {
                if (this.Started)
                {
                    if (WaitforComplet)
                    {
                        // Passing true makes Shutdown wait for running jobs to finish. The call
                        // without an argument does not wait.
                        this.scheduler.Shutdown(true);
                    }
                    else
                    {
                        this.scheduler.Shutdown();
                    }
                    // With the flag cleared, a later StartSchedular builds a fresh factory and
                    // scheduler through AddListener.
                    this.Started = false;
                }
            }
        }

        private void AddListener(IJobListener NJobListener)
        {
            // A new factory is made on every start, and GetScheduler uses its default
            // configuration.
            this.scheduleFactory = new StdSchedulerFactory();
            this.scheduler = this.scheduleFactory.GetScheduler();
            this.scheduler.AddGlobalJobListener(NJobListener);
        }

        public void ScheduleJob(JobDetail JDetails, Trigger[] Triggers)
        {
            // Any existing job with this name, in any case, is deleted first, along with its
            // triggers, so the job is fully replaced rather than merged.
            if (IsJobExists(JDetails.Name, JDetails.Group))
            {
                foreach (string job in scheduler.GetJobNames(JDetails.Group))
                {
                    if (job.Equals(JDetails.Name, StringComparison.OrdinalIgnoreCase))
                        scheduler.DeleteJob(job, JDetails.Group);
                }
            }

            // Passing true replaces any stored job with the same name and group.
            scheduler.AddJob(JDetails, true);
            this.scheduler.PauseJob(JDetails.Name, JDetails.Group);

            foreach (var trigger in Triggers)
            {
                // No job detail is given here, so each trigger must already name this job's name
                // and group.
                this.scheduler.ScheduleJob(trigger);
            }
            this.scheduler.ResumeJob(JDetails.Name, JDetails.Group);
        }

        public bool IsJobExists(string JobName, string GroupName)
        {
            // Returns on the first match, so "Scan" and "scan" count as the same job.
            foreach (string job in Scheduler.GetJobNames(GroupName))
            {
                if (job.Equals(JobName, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        public List<JobDetail> GetAllTasks(string TaskType)
        {
            List<JobDetail> lstJobdetails = new List<JobDetail>();
            // TaskType is used as the group name.
            foreach (string job in scheduler.GetJobNames(TaskType))
            {
                lstJobdetails.Add(scheduler.GetJobDetail(job, TaskType));
            }
            return lstJobdetails;
        }

        public Dictionary<string, DateTime> GetAllJobsNextScanTime(string TaskType)
        {
            Dictionary<string, DateTime> dicJobStartTime = new Dictionary<string, DateTime>();
            foreach (string job in scheduler.GetJobNames(TaskType))
            {
                // Only the first trigger returned for each job is used, with its UTC next fire
                // time converted to local time. A job with no triggers gets no entry, and Value
                // throws if that trigger has no next fire time.
                foreach (Trigger trigger in scheduler.GetTriggersOfJob(job, TaskType))
                {
                    dicJobStartTime.Add(job, trigger.GetNextFireTimeUtc().Value.ToLocalTime());
                    break;
                }
            }
            return dicJobStartTime;
        }

        public DateTime? GetJobsNextScanTime(string jobname, string TaskType)
        {
            DateTime? jobStartTime = null;
            // Unlike GetAllJobsNextScanTime, the result stays in UTC. It is null when the job has
            // no triggers or its first trigger has no next fire time.
            foreach (Trigger trigger in scheduler.GetTriggersOfJob(jobname, TaskType))
            {
                jobStartTime = trigger.GetNextFireTimeUtc();
                break;
            }

            return jobStartTime;
        }
    }
}

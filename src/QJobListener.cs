/*
 * Once registered as a global listener, this is told about every job the scheduler runs. It logs
 * to the console when a job starts and completes, and passes each starting job's context to
 * subscribers of NewTriggerReceived.
 */
using System;

using Quartz;
using Quartz.Impl;

namespace QTaskScheduler
{
    public class QJobListener : IJobListener
    {
        /// <summary>
        /// A vetoed job is ignored: nothing is logged and no event is raised.
        /// </summary>
        public void JobExecutionVetoed(JobExecutionContext context)
        {

        }

        public void JobToBeExecuted(JobExecutionContext context)
        {
            System.Console.WriteLine("=====NJobListener: Job Name: {0} Trigger started", context.JobDetail.Name);
            // The event is copied to a local before the null check, so a subscriber removed on
            // another thread cannot leave it null between the check and the call.
            NewTriggerReceivedEventHandler handler = NewTriggerReceived;
            if (handler != null)
                handler(context);
        }
        public void JobWasExecuted(JobExecutionContext context, JobExecutionException jobException)
        {
            System.Console.WriteLine("=====NJobListener: Job Name: {0} Trigger Completed", context.JobDetail.Name);
        }
        public string Name
        {
            get { return "SampleJobListener"; }
        }

        #region NewTriggerReceived
        public delegate void NewTriggerReceivedEventHandler(JobExecutionContext Context);
        public event NewTriggerReceivedEventHandler NewTriggerReceived;
        #endregion
    }
}

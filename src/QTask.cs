/*
 * A job that only prints the current local time and its job name each time one of its triggers
 * fires it.
 */
using System;

using Quartz;
using Quartz.Impl;

namespace QTaskScheduler
{
    public class QTask : IStatefulJob
    {
        public void Execute(JobExecutionContext context)
        {
            System.Console.WriteLine("++++++DateTime: {0}, Job Name: {1} Trigger Execute", System.DateTime.Now, context.JobDetail.Name);
        }
    }
}

using Quartz;
using Quartz.Impl;

namespace QTaskScheduler
{
    public class QTaskActions
    {
        IScheduler m_scheduler;

        public QTaskActions()
        {
            m_scheduler = QuartzExtended.Instance.Scheduler;
        }

        /// <summary>
        /// GroupTaskType is not used here. Each trigger must be a CronTrigger, or the cast throws.
        /// </summary>
        public void ScheduleJob(JobDetail NJobDetail, string GroupTaskType, Trigger[] triggers)
        {
            int count = 0;
            // Add throws if the map already holds "Counter", so the same JobDetail cannot be
            // passed twice.
            NJobDetail.JobDataMap.Add("Counter", count);
            foreach (Trigger trigger in triggers)
            {
                CronTrigger cTrigger = (CronTrigger)trigger;
                m_scheduler.ScheduleJob(NJobDetail, cTrigger);
            }
        }

        public void RemoveJob(JobDetail NJobDetail)
        {
            // Always deletes from group "test", whatever group the job detail names.
            m_scheduler.DeleteJob(NJobDetail.Name, "test");
        }
    }
}

/*
 * Schedules and deletes jobs on the shared scheduler held by QuartzExtended.
 */
using Quartz;
using Quartz.Impl;

namespace QTaskScheduler
{
    public class QTaskActions
    {
        IScheduler m_scheduler;

        /// <summary>
        /// The scheduler is read once, here. Construct this only after StartSchedular has created
        /// it, or the field stays null.
        /// </summary>
        public QTaskActions()
        {
            m_scheduler = QuartzExtended.Instance.Scheduler;
        }

        public void ScheduleJob(JobDetail NJobDetail, string GroupTaskType, Trigger[] triggers)
        {
            // Counter is reset to 0 in the job's data map each time the job is scheduled through
            // this method.
            NJobDetail.JobDataMap["Counter"] = 0;
            foreach (Trigger trigger in triggers)
            {
                CronTrigger cTrigger = (CronTrigger)trigger;
                // The first trigger registers the job together with itself, and the later ones
                // attach to the stored job. Every element must be a CronTrigger or the cast
                // throws.
                if (trigger == triggers[0])
                    m_scheduler.ScheduleJob(NJobDetail, cTrigger);
                else
                    m_scheduler.ScheduleJob(cTrigger);
            }
        }

        public void RemoveJob(JobDetail NJobDetail)
        {
            m_scheduler.DeleteJob(NJobDetail.Name, NJobDetail.Group);
        }
    }
}

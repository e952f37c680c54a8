using System;

using Quartz;
using Quartz.Impl;

namespace QTaskScheduler
{
    class Test
    {
        static void Main(string[] args)
        {
            QJobListener QJobListen = new QJobListener();

            // Main returns right after this call, so the process may exit before the five-minute
            // delay passes.
            QuartzExtended.Instance.StartSchedular(QJobListen,new TimeSpan(0,5,0));
        }
    }
}

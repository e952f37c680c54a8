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

            // Main waits for Enter (or the end of its input), so that the process lives past the
            // five-minute delay.
            QuartzExtended.Instance.StartSchedular(QJobListen,new TimeSpan(0,5,0));
            Console.ReadLine();
        }
    }
}

using System;
using Quartz;
using Quartz.Spi;

namespace Branebex.Common.Scheduler
{
    public class QuartzFactory : IJobFactory
    {
        private readonly System.IServiceProvider _serviceProvider;
        public QuartzFactory(System.IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
        {
            IJobDetail jobDetail = bundle.JobDetail;     
            var job = (IJob)_serviceProvider.GetService(jobDetail.JobType);
            return job;
        }

        public void ReturnJob(IJob job)
        {
            if (job is IDisposable)
                (job as IDisposable).Dispose();
        }
    }
}

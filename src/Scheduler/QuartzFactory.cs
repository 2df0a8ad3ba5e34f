/*
 * Builds Quartz jobs from the dependency container, giving each job its own service scope and
 * disposing that scope when Quartz hands the job back.
 */
using System;
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Quartz.Spi;

namespace Branebex.Common.Scheduler
{
    public class QuartzFactory : IJobFactory
    {
        private readonly System.IServiceProvider _serviceProvider;
        // Each job runs in a scope of its own, which owns the job and is disposed when it returns.
        private readonly ConcurrentDictionary<IJob, IServiceScope> _scopes = new ConcurrentDictionary<IJob, IServiceScope>();
        public QuartzFactory(System.IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
        {
            IJobDetail jobDetail = bundle.JobDetail;     
            var scope = _serviceProvider.CreateScope();
            // The job type has to be registered in the container, which AddQuartz does with scoped
            // lifetime, so each new scope yields a fresh instance.
            var job = (IJob)scope.ServiceProvider.GetService(jobDetail.JobType);
            _scopes[job] = scope;
            return job;
        }

        public void ReturnJob(IJob job)
        {
            // A job whose scope is not found in the map is left alone.
            if (_scopes.TryRemove(job, out IServiceScope scope))
                scope.Dispose();
        }
    }
}

/*
 * Finds job types in an assembly, reads each one's schedule from appsettings.json, and wires them
 * into Quartz through the dependency container. AddQuartz must run first: it registers
 * QuartzFactory and every found job type as scoped, and calls ScheduleAllJob, which fills the
 * static jobList and schedulerJobDic. StartSchedulerJobs, called later on the application builder,
 * hands that dictionary to a scheduler whose job factory comes from the container, so each fired
 * job is built inside its own scope.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Branebex.Common.Utility;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Branebex.Common.Scheduler
{
    public static class Scheduler
    {
        /// <summary>
        /// 当前Assambly中的Job
        /// </summary>
        private static List<Type> jobList { get; set; }

        /// <summary>
        /// 配置要计划的作业
        /// </summary>
        private static Dictionary<IJobDetail, IReadOnlyCollection<ITrigger>> schedulerJobDic { get; set; }
        /// <summary>
        /// The IScheduler singleton is built lazily: the delegate runs, and that scheduler starts,
        /// only the first time IScheduler is resolved, and GetScheduler().Result blocks on the
        /// async call.
        /// </summary>
        public static void AddQuartz(this IServiceCollection services, Assembly assembly = null)
        {
            //程序入口获取配置文件appsetting.json SchedulerJons节点的任务信息
            services.AddSingleton<IJobFactory, QuartzFactory>();
            ScheduleAllJob(assembly);
            // Scoped lifetime lets QuartzFactory get a new job instance for every scope it
            // creates.
            jobList.ForEach((jobType) =>
                services.Add(new ServiceDescriptor(jobType, jobType, ServiceLifetime.Scoped)));
            services.AddSingleton(provider =>
            {
                StdSchedulerFactory schedulerFactory = new StdSchedulerFactory();
                IScheduler scheduler = schedulerFactory.GetScheduler().Result;
                scheduler.JobFactory = provider.GetService<IJobFactory>();
                scheduler.Start();
                return scheduler;
            });
        }
        /// <summary>
        /// 扫描全部任务
        /// </summary>
        public static void ScheduleAllJob(Assembly assembly = null)
        {
            // With no assembly given, the entry assembly is scanned, which is the host application
            // rather than this library.
            if (assembly == null)
            {
                assembly = Assembly.GetEntryAssembly();
            }
            // Matches by interface name only, so any interface called IJob qualifies; abstract
            // types, interfaces included, are skipped.
            jobList = assembly.GetTypes().Where(x => !x.IsAbstract && x.GetInterfaces().Any(i => i.Name == "IJob")).ToList();//获取当前Assambly中的Job
            schedulerJobDic = new Dictionary<IJobDetail, IReadOnlyCollection<ITrigger>>();
            foreach (Type jobType in jobList)
            {
                var builder =
                    new ConfigurationBuilder().SetBasePath(Directory.GetCurrentDirectory()).AddJsonFile("appsettings.json");
                IConfigurationRoot configuration = builder.Build();
                // The full type name plus a suffix is read as one key under Scheduler:Jobs, since
                // only a colon splits configuration paths; for a job App.Jobs.Clean the key is
                // App.Jobs.Clean.Interval.
                string jobInterval = configuration.GetSection("Scheduler").GetSection("Jobs").GetValue<string>(jobType.FullName + ".Interval");
                IJobDetail jobDetail = JobBuilder.Create(jobType)
                  .WithIdentity(jobType.FullName, jobType.Namespace)
                  .Build();
                // A whole-number Interval wins, and with Interval 30 the job fires at once and
                // then every 30 seconds forever; anything else, a missing key included, falls
                // through to the cron setting.
                if (!int.TryParse(jobInterval, out int interval))
                {
                    //根据设定的job执行规则构建Trigger
                    string jobCron = configuration.GetSection("Scheduler").GetSection("Jobs").GetValue<string>(jobType.FullName + ".cron");
                    if (string.IsNullOrEmpty(jobCron))
                    {
                        // A job with neither setting stays registered in the container but is
                        // never scheduled.
                        continue;
                    }
                    // Both trigger kinds are named after the job's full name plus _Trigger in the
                    // job's namespace group and start at once; the cron expression goes to Quartz
                    // unchanged.
                    var cronTrigger = TriggerBuilder.Create()
                       .WithIdentity(jobType.FullName + "_Trigger", jobType.Namespace)
                       .StartNow()
                       .WithCronSchedule(jobCron)
                       .Build();
                    HashSet<ITrigger> triggerList = new HashSet<ITrigger>();
                    triggerList.Add(cronTrigger);
                    schedulerJobDic.Add(jobDetail, triggerList);
                }
                else
                {
                    //根据设定的间隔Trigger
                    var simpleTrigger = TriggerBuilder.Create()
                       .WithIdentity(jobType.FullName + "_Trigger", jobType.Namespace)
                       .StartNow()
                       .WithSimpleSchedule(x => x.WithIntervalInSeconds(interval)
                       .RepeatForever())
                       .Build();
                    // Each job gets exactly one trigger, wrapped in a set because ScheduleJobs
                    // takes a collection per job detail.
                    HashSet<ITrigger> triggerList = new HashSet<ITrigger>();
                    triggerList.Add(simpleTrigger);
                    schedulerJobDic.Add(jobDetail, triggerList);
                }     
            }
        }

        /// <summary>
        /// Needs ScheduleAllJob to have run through AddQuartz; before that, schedulerJobDic is
        /// null.
        /// </summary>
        public static void StartSchedulerJobs(this IApplicationBuilder app)
        {
            StdSchedulerFactory schedulerFactory = new StdSchedulerFactory();
            IScheduler scheduler = schedulerFactory.GetScheduler().Result;
            scheduler.JobFactory = HttpHelper.GetService<IJobFactory>();
            // With replace set to true, stored jobs and triggers of the same identity are
            // overwritten rather than rejected as duplicates.
            scheduler.ScheduleJobs(schedulerJobDic, true);
            scheduler.Start();
        }
    }
}

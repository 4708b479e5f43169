using System.Data;
using OBRIVIA.Data;
using Quartz;
using Quartz.Impl;

namespace OBRIVIA.QuartzSheduler
{
    /// <summary>
    /// Schedules the active cron jobs of dbo.CronJobs in Quartz.
    /// </summary>
    public static class JobScheduler
    {
        public static IScheduler Scheduler { get; private set; }

        public static void Start(DataManager conf)
        {
            Scheduler = new StdSchedulerFactory().GetScheduler().Result;
            Scheduler.Start().Wait();
            foreach (DataRow row in conf.DataTable("SELECT CronJobId, CronExpression FROM dbo.CronJobs WHERE Active = 1").Rows)
            {
                var job = JobBuilder.Create<CronJob>().WithIdentity(row["CronJobId"].ToString()).UsingJobData("CronJobId", row["CronJobId"].ToString()).Build();
                Scheduler.ScheduleJob(job, TriggerBuilder.Create().WithCronSchedule(row["CronExpression"].ToString()).Build()).Wait();
            }
        }
    }

    /// <summary>
    /// One cron job of dbo.CronJobs.
    /// </summary>
    public class CronJob : IJob
    {
        /// <summary>
        /// Runs the job's process (dbo.CronJobs.ProcessName); a failure is logged.
        /// </summary>
        public Task Execute(IJobExecutionContext context)
        {
            string cronJobId = context.JobDetail.JobDataMap.GetString("CronJobId");
            try
            {
                string processName = OBRIVIA.Utilities.SQL.SQLUtilities.GetValueSQL("SELECT ProcessName FROM dbo.CronJobs WHERE CronJobId = @cronJobId", parameters: new { cronJobId })?.ToString();
                OBRIVIA.UI.Process.ExecProcessChain(processName, null, null, null, null);
            }
            catch (Exception ex)
            {
                OBRIVIA.Utilities.General.Util.LogError(ex.Message, "CronJob " + cronJobId);
            }
            return Task.CompletedTask;
        }
    }
}

/*
 * Runs enabled one-time jobs whose scheduled time has passed, from both the farm timer service and
 * the web service, then waits for them and starts another pass. Each pass first gathers
 * running-job entries for such due jobs whose status is checked against Aborted and Failed; if any
 * exist, it prints their titles and stops. Otherwise it calls Execute on each due job and polls
 * until nothing is running. Passes repeat until one finds no due jobs or finds failures.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.StsAdmin;
using Zensalix.SharePoint.Features.Util;
using Zensalix.SharePoint.StsAdmin.Util;

namespace Zensalix.SharePoint.StsAdmin
{
    public class JobDefinitionExecutor : BaseConsoleHelper
    {
        public int JobExecutionTimeoutSeconds { get; set; }

        /// <summary>
        /// The default timeout is 300 seconds, which is five minutes.
        /// </summary>
        public JobDefinitionExecutor() : this(300) { }

        public JobDefinitionExecutor(int jobExecutionTimeoutSeconds)
        {
            JobExecutionTimeoutSeconds = jobExecutionTimeoutSeconds;
        }

        /// <summary>
        /// ExecutionCount sums the jobs started over all passes. FailedJobs is replaced on each
        /// pass, so it holds only the last pass's failures.
        /// </summary>
        public class ExecutionReport
        {
            public int ExecutionCount { get; set; }

            public List<SPJobDefinition> FailedJobs { get; set; }
            public bool HasFailedJobs { get { return FailedJobs != null && FailedJobs.Count > 0; } }

            public ExecutionReport()
            {
                ExecutionCount = 0;
            }
        }

        public ExecutionReport ExecuteJobDefinitions()
        {
            var report = new ExecutionReport();
            ExecuteJobDefinitions(report);
            return report;
        }

        private void ExecuteJobDefinitions(ExecutionReport report)
        {
            // Assigned anew on each pass; failures from either service stop the run before
            // anything is executed.
            report.FailedJobs = GetAbortedAndFailedJobs(SPFarm.Local.TimerService);
            report.FailedJobs.AddRange(GetAbortedAndFailedJobs(SPFarm.Local.Services.GetValue<SPWebService>()));

            //only run if there are no failed jobs
            if (report.HasFailedJobs)
            {
                Console.WriteLine("The following jobs encountered failures:");
                foreach (SPJobDefinition job in report.FailedJobs)
                {
                    Console.WriteLine(string.Format("\t{0}", job.Title));
                }
                return;
            }

            int jobCount = ExecuteJobDefinitions(SPFarm.Local.TimerService);
            jobCount += ExecuteJobDefinitions(SPFarm.Local.Services.GetValue<SPWebService>());
            if (jobCount > 0)
            {
                report.ExecutionCount += jobCount;
                // WaitForJobsToComplete calls back into this method, so the recursion ends only at
                // a pass with zero due jobs or with failures.
                WaitForJobsToComplete(report);
            }
        }

        private List<SPJobDefinition> GetAbortedAndFailedJobs(SPService service)
        {
            return service.RunningJobs.Cast<SPRunningJob>().Where(j =>
                                                 j.Status.Is(SPRunningJobStatus.Aborted, SPRunningJobStatus.Failed) &&
                                                 j.JobDefinition != null && IsValidOneTimeScheduledJob(j.JobDefinition)).
                Select(j => j.JobDefinition).ToList();
        }

        /// <summary>
        /// The job must be enabled and have an SPOneTimeSchedule that is due. For example, a
        /// one-time job set ten minutes ahead returns false, and any other schedule type fails the
        /// as-cast and returns false.
        /// </summary>
        private bool IsValidOneTimeScheduledJob(SPJobDefinition job)
        {
            if (job.IsDisabled || job.Schedule == null) return false;
            var schedule = job.Schedule as SPOneTimeSchedule;
            if (schedule == null) return false;
            return schedule.Time <= DateTime.Now;
        }

        private int ExecuteJobDefinitions(SPService service)
        {
            var jobList = service.JobDefinitions.Cast<SPJobDefinition>().Where(j => IsValidOneTimeScheduledJob(j)).ToList();
            foreach (var job in jobList)
            {
                DoConsoleAction(string.Format("Executing Job Definition: {0}", job.Title), () => job.Execute(Guid.Empty));
            }
            return jobList.Count;
        }

        private void WaitForJobsToComplete(ExecutionReport report)
        {
            DoConsoleAction("Waiting for jobs to complete", () =>
            {
                var timer = Stopwatch.StartNew();
                while (RunningJobsExist)
                {
                    // Checked before each one-second sleep, so with 300 the throw comes after
                    // roughly 301 seconds. DoConsoleAction catches it and counts one error, and
                    // the leading space separates the message from the dots.
                    if (timer.Elapsed.TotalSeconds > JobExecutionTimeoutSeconds)
                        throw new TimeoutException(" Job execution timed out");
                    Console.Write(".");
                    Thread.Sleep(1000);
                }
                Console.Write(" ");
            });

            // This runs even after a timeout, so another pass still starts.
            ExecuteJobDefinitions(report);
        }

        private bool RunningJobsExist
        {
            get
            {
                var jobs = SPFarm.Local.TimerService.RunningJobs.Cast<SPRunningJob>().ToList();
                jobs.AddRange(SPFarm.Local.Services.GetValue<SPWebService>().RunningJobs.Cast<SPRunningJob>());
                return jobs.Count(j => j.Status.Is(SPRunningJobStatus.Running, SPRunningJobStatus.Initialized)) > 0;
            }
        }
    }
}

/*
 * Runs every enabled one-time timer job definition from the farm's timer service and web service,
 * then waits for the farm's running jobs to finish before starting another pass. The public
 * ExecuteJobDefinitions and WaitForJobsToComplete call each other, so passes repeat until a pass
 * finds no one-time job to execute. Jobs whose running instances are Failed or Aborted are
 * skipped, and their titles are printed once per executer instance through a failed-id list shared
 * by all passes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Zensalix.SharePoint.Features.Util;
using Zensalix.SharePoint.StsAdmin.Util;

namespace Zensalix.SharePoint.StsAdmin
{
    public class JobDefinitionExecuter : BaseConsoleHelper
    {
        /// <summary>
        /// Upper bound in seconds for each wait in WaitForJobsToComplete; it is checked once per
        /// second while polling.
        /// </summary>
        private int _jobExecutionTimeoutSeconds;
        /// <summary>
        /// Kept for the executer's lifetime so every recursive pass sees which failures were
        /// already printed.
        /// </summary>
        private List<Guid> _reportedFailedJobIds;

        public int JobExecutionTimeoutSeconds
        {
            get { return _jobExecutionTimeoutSeconds; }
            set { _jobExecutionTimeoutSeconds = value; }
        }

        public JobDefinitionExecuter()
            : this(300)
        {

        }

        public JobDefinitionExecuter(int jobExecutionTimeoutSeconds)
        {
            JobExecutionTimeoutSeconds = jobExecutionTimeoutSeconds;
            ReportedFailedJobIds = new List<Guid>();
        }

        private List<Guid> ReportedFailedJobIds
        {
            get { return _reportedFailedJobIds; }
            set { _reportedFailedJobIds = value; }
        }


        /// <summary>
        /// A pass that executes nothing skips the wait, which ends the recursion; for example,
        /// counts 2 and 0 give 2, so the wait runs and then another pass follows.
        /// </summary>
        public void ExecuteJobDefinitions()
        {
            var numJobs = ExecuteJobDefinitions(SPFarm.Local.TimerService);
            numJobs += ExecuteJobDefinitions(SPFarm.Local.Services.GetValue<SPWebService>());

            if (numJobs > 0)
                WaitForJobsToComplete();
        }

        private int ExecuteJobDefinitions(SPService service)
        {
            // Only enabled definitions with an SPOneTimeSchedule are considered; recurring jobs
            // are ignored.
            var oneTimeJobs = service.JobDefinitions.Cast<SPJobDefinition>().Where(j => !j.IsDisabled && j.Schedule != null && j.Schedule is SPOneTimeSchedule).ToList();
            var failedJobIds = service.RunningJobs.Cast<SPRunningJob>()
                                      .Where(j =>
                                    j.Status.Is(SPRunningJobStatus.Failed, SPRunningJobStatus.Aborted))
                                      .Select(j => j.JobDefinitionId).ToList();
            // Only failures not yet in ReportedFailedJobIds are reported, so each failing job
            // title is printed once across all passes.
            var newlyFailedJobs = oneTimeJobs.Where(j => failedJobIds.Contains(j.Id) && !ReportedFailedJobIds.Contains(j.Id)).ToList();

            if (newlyFailedJobs.Count > 0)
            {
                Console.WriteLine("The following jobs encountered failures:");
                foreach (var failedJob in newlyFailedJobs)
                    Console.WriteLine(string.Format("\t{0}", failedJob.Title));

                ReportedFailedJobIds.AddRange(newlyFailedJobs.Select(j => j.Id));
            }

            // Every job with a Failed or Aborted running instance is skipped, including ones
            // reported in earlier passes, so failed jobs never keep the loop going.
            var nonFailedJobs = oneTimeJobs.Where(j => !failedJobIds.Contains(j.Id)).Select(j => j.Id).ToList();

            foreach (Guid jobID in nonFailedJobs)
            {
                // The definition is fetched again by Id from the service's collection before it is
                // run.
                SPJobDefinition job = service.JobDefinitions[jobID];
                DoConsoleAction(string.Format("Executing Job Definition: {0}", job.Title),
                    () => job.Execute(Guid.Empty)
                    );
            }
            // This count, not the number of successful runs, decides whether the caller waits and
            // runs another pass.
            return nonFailedJobs.Count;
        }

        private void WaitForJobsToComplete()
        {
            DoConsoleAction("Waiting for jobs to complete",
        () =>
            {
                var sw = Stopwatch.StartNew();
                while (RunningJobsExist)
                {
                    // If jobs are still online or initialized after JobExecutionTimeoutSeconds
                    // (300 by default), the TimeoutException is reported as an error by
                    // DoConsoleAction, and the next pass still starts.
                    if (sw.Elapsed.TotalSeconds > JobExecutionTimeoutSeconds)
                        throw new TimeoutException(" Job execution timed out");
                    Console.Write(".");
                    Thread.Sleep(1000);
                }
                Console.Write(" ");
            }
        );

            // Runs after the wait even if it timed out, so the next pass can report new failures
            // and pick up remaining jobs.
            ExecuteJobDefinitions();
        }

        private bool RunningJobsExist
        {
            get
            {
                var runningJobs = SPFarm.Local.TimerService.RunningJobs.Cast<SPRunningJob>().ToList();
                runningJobs.AddRange(SPFarm.Local.Services.GetValue<SPWebService>().RunningJobs.Cast<SPRunningJob>());
                // A job counts as still running while its status is Online or Initialized on
                // either service.
                return runningJobs.Count(j => j.Status.Is(SPRunningJobStatus.Online, SPRunningJobStatus.Initialized)) > 0;
            }
        }


    }
}

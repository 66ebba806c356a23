using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.StsAdmin;
using Zensalix.SharePoint.StsAdmin.Util;

namespace Zensalix.SharePoint.StsAdmin
{
    /// <summary>
    /// STSADM command that takes no parameters and hands all the work to JobDefinitionExecutor.
    /// </summary>
    public class SmartExecuteJobDefinitionsCommand : BaseStsadmCommand
    {
        protected override void CreateParameters()
        {
        }

        protected override void ValidateParameters()
        {
        }

        protected override void Execute()
        {
            try
            {
                var executor = new JobDefinitionExecutor(); 
                var report = executor.ExecuteJobDefinitions();
                // Overwrites the count instead of adding to it; nothing else has been counted by
                // this point. Jobs that had failed before this run stop it with no error of the
                // executor's own, so they are counted instead; a job that fails in this run is
                // counted once, by the executor.
                ErrorCount = executor.ErrorCount > 0 ? executor.ErrorCount : report.FailedJobs.Count;
            }
            catch (Exception ex)
            {
                this.ErrorCount++;
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                // Rethrowing with "throw ex" replaces the stack trace, which is why it is printed
                // above first.
                throw ex;
            }
        }
    }
}

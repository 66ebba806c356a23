using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.StsAdmin;

namespace Zensalix.SharePoint.StsAdmin
{
    /// <summary>
    /// Template for STSADM commands: parameters are declared, filled from the arguments, validated,
    /// then Execute runs.
    /// </summary>
    public abstract class BaseStsadmCommand : ISPStsadmCommand
    {
        private SPWebService _farmWebService;

        /// <summary>
        /// Each parameter goes on its own line; lines after the first are tab-indented so they line
        /// up under STSADM's own usage prefix. Flags show no value placeholder and anything not
        /// Required is wrapped in brackets, e.g. "[-url &lt;site url&gt;]".
        /// </summary>
        public virtual string GetHelpMessage(string command)
        {
            // Parameters are rebuilt here as well because help can be asked for without Run being
            // called.
            Initialize();
            var builder = new StringBuilder();
            bool isFirstRow = true;
            foreach (var parameter in Parameters.Values)
            {
                var line = new StringBuilder();
                line.AppendFormat("-{0}", parameter.Name);
                if (parameter.Type != ParameterType.Flag) line.AppendFormat(" <{0}>", parameter.Description);
                if (parameter.Type != ParameterType.Required) line.Insert(0, "[").Append("]");
                if (!isFirstRow) builder.Append("\t");
                builder.AppendLine(line.ToString());
                isFirstRow = false;
            }

            return builder.ToString();
        }

        /// <summary>
        /// Always returns 0; errors are reported only through the output text, which is empty when
        /// ErrorCount is 0. Example: 2 errors give "The x command completed with 2 errors".
        /// </summary>
        public int Run(string command, StringDictionary arguments, out string output)
        {
            // Must come before SetParameterValues, which looks keys up in the fresh dictionary;
            // each call discards any values from an earlier run.
            Initialize();
            SetParameterValues(arguments);
            ValidateParameters();
            Execute();
            Console.WriteLine();
            output = ErrorCount == 0 
                ? string.Empty 
                : string.Format("The {0} command completed with {1} error{2}", command, this.ErrorCount, this.ErrorCount == 1 ? string.Empty : "s");

            return 0;
        }

        protected ParameterDictionary Parameters { get; private set; }

        private void Initialize()
        {
            Parameters = new ParameterDictionary();
            CreateParameters();
        }

        /// <summary>
        /// Implement this method to declare the parameters associated with your STSADM command and add them to
        /// the Parameters dictionary.
        /// </summary>
        protected abstract void CreateParameters();


        private void SetParameterValues(StringDictionary arguments)
        {
            foreach (string key in arguments.Keys)
            {
                if ("o".Equals(key)) continue;  //ignore this argument as setup by STSADM when execute cmd is used
                // Any argument key not declared in CreateParameters aborts the run before
                // validation or execution.
                if (!Parameters.ContainsKey(key)) throw new ArgumentException("Invalid Parameter: " + key);

                var parameter = Parameters[key];
                parameter.IsSpecified = true;
                parameter.Value = arguments[key];
            }
        }

        /// <summary>
        /// Implement this method to validate the inputs to our STSADM command using declared parameters.  Make sure
        /// you call Parameters["MyParamName"].IsSpecified to ensure that the user has specified a value for
        /// the Parameter, and Paraters["MyParamName"].Value to retrieve the user's specified string value
        /// </summary>
        protected abstract void ValidateParameters();

        /// <summary>
        /// Implement this method to execute your STSADM command
        /// </summary>
        protected abstract void Execute();

        protected SPWebService FarmWebService
        {
            get
            {
                // Looked up once on first use and cached for the lifetime of this command
                // instance.
                if (_farmWebService == null) _farmWebService = SPFarm.Local.Services.GetValue<SPWebService>("");
                return _farmWebService;
            }
        }

        /// <summary>
        /// Counts errors for the summary in Run; subclasses set or add to it.
        /// </summary>
        protected int ErrorCount = 0;
    }
}

using System;
using System.Collections.Generic;

namespace   Selmetra.Thermography.SmartView.ReportingUI
{
    /// <summary>
    /// Generates Reports
    /// </summary>
    public class Reporter : IDisposable
    {
        #region IDisposable Members

        /// <summary>
        /// Drops the manager reference and asks for a generation 0 collection. Calls after Dispose
        /// throw NullReferenceException because rm is null.
        /// </summary>
        void IDisposable.Dispose()
        {
            rm = null;
            GC.Collect(0);
        }

        #endregion

        /// <summary>
        /// Every public member delegates to this instance.
        /// </summary>
        private ReportManager rm = new ReportManager();

        public Reporter()
        {
        }

        /// <summary>
        /// Gets a report info with following details.
        /// UserCanDelete
        /// UserCanEdit
        /// UserCanPreview
        /// UserowerByRoot
        /// IsSystemReport
        /// ReportDefination 
        /// Path
        /// </summary>
        /// <param name="reportName">Report Name</param>
        /// <returns>IReportInfo Instance providing report information</returns>
        public IReportTemplateInfo GetReportTemplateInfo(string reportName)
        {
            return rm.GetReportTemplateInfo(reportName);
        }

        /// <summary>
        /// Returns a List of Available Report Names
        /// </summary>
        public List<ReportTemplateFileInfo> SupportedReports()
        {
            return rm.SupportedReports();
        }

        /// <summary>
        /// Method checks if a report template is  Quick Reportable
        /// </summary>
        public bool IsReportQuickReportable(string reportName)
        {
            return rm.IsReportQuickReportable(reportName);
        }
    }
}

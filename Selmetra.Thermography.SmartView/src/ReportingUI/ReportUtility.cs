using System.Collections;

using System;
using System.IO;
using System.CodeDom.Compiler;

namespace Selmetra.Thermography.SmartView.ReportingUI
{
    /// <summary>
    /// Holds only static helpers; the private constructor stops instances being created. One temp
    /// file collection serves all reports, and only DeleteTempFiles empties it.
    /// </summary>
    public sealed class ReportUtility
    {
        private ReportUtility()
        {

        }

        /// <summary>
        /// Delete the temporary files that were used for creating reports.
        /// </summary>
        public static void DeleteTempFiles()
        {
            // Clean up temp files
            tfc.Delete();
            GC.Collect();
        }

        // declared static so they can be deleted at the end of the report generation
        private static TempFileCollection tfc = new TempFileCollection(Path.GetTempPath(), false);

        public static void CollapseTableColumns(ArrayList reportControls, ArrayList includeReportControls, float yLocation)
        {
        }
    }
}

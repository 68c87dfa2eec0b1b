using System;
using System.Collections.Generic;

namespace NGSolutionGlobals
{
    /// <summary>
    /// Data of a report: the session, the totals, the filter in force and the rows.
    /// </summary>
    public class ReportConfigData
    {
        public ReportConfigData()
        {
            ReportScanItem = new List<object>();
        }

        public DateTime SessionStartDate { get; set; }

        public DateTime SessionEndDate { get; set; }

        public int ScannerTotal { get; set; }

        public int UpdateSuccessTotal { get; set; }

        public int UpdateFailTotal { get; set; }

        public string Errors { get; set; } = "";

        /// <summary>Summary of the filter in force.</summary>
        public string Filter { get; set; } = "";

        /// <summary>Report rows (scanners).</summary>
        public List<object> ReportScanItem { get; set; }
    }
}

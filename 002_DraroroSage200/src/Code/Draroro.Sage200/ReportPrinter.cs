/*
 * Loads a report by file name from the report folders of its file type, applies criteria, and then
 * sends it to a PDF file or a window. The criterion names it added are tracked, so SetCriteria can
 * replace earlier criteria on the same loaded report before another Export or Run. Static helpers
 * turn an @-prefixed report key into a file name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Sage.Accounting;
using Sage.Accounting.Reporting;
using Sage.Utils;
using Sage.Accounting.Financials;
using Sage.Reporting.Engine.Integration;

namespace Draroro.Sage200
{
    public class ReportPrinter : IReportingEngineHost
    {
        private string Printer;

        /// <summary>
        /// Declares the Windows spooler call that sets the user's default printer by name; it
        /// returns false on failure.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetDefaultPrinter(string Name);

        /// <summary>
        /// Chains to the two-argument constructor, so the report is found and loaded before the
        /// printer name is stored.
        /// </summary>
        public ReportPrinter(string ReportFileName, Criteria Criteria, string Printer) : this(ReportFileName, Criteria)
        {
            this.Printer = Printer;
        }

        /// <summary>
        /// Holds the names of the criteria added to the export service, so SetCriteria can remove
        /// exactly those names.
        /// </summary>
        private List<string> Criterions = new List<string>();

        public ReportPrinter(string ReportFileName, Criteria Criteria)
        {
            ReportingEngine re = new ReportingEngine();
            reportingEngineSite = re.CreateInstance(this);

            ExportService = this.reportingEngineSite.GetService(ServiceIdentifiers.Export) as IExportService;

            // Searches the folders for the report's file type in order, and the first folder that
            // contains the file wins. If no folder has it, an ApplicationException is thrown.
            List<string> reportPaths = ReportHelper.GetReportPaths(ReportHelper.GetFileType(ReportFileName));
            string reportFile = null;

            foreach (string folder in reportPaths)
            {
                string candidate = Path.Combine(folder, ReportFileName);
                if (File.Exists(candidate))
                {
                    reportFile = candidate;
                    break;
                }
            }

            if (!string.IsNullOrEmpty(reportFile))
            {
                ExportService.Load(reportFile);
                this.AddCriteria(Criteria);
                return;
            }

            throw new ApplicationException(string.Format("Report deos not exist: '{0}'", ReportFileName));
        }

        public static string GetReportFileNameFromKey(string keyName)
        {
            string fileName = string.Empty;
            if (keyName != null)
            {

                if (ReportPrinter.ReportIsKey(keyName))
                {
                    ReportKey reportKey = Sage.Accounting.Reporting.ReportKeysFactory.Factory.CreateNew()[keyName.Substring(1)];
                    if (reportKey != null)
                    {
                        fileName = reportKey.FileName;
                    }
                }
            }
            return fileName;
        }

        /// <summary>
        /// Any name starting with @ counts as a key; a null argument throws, which is why
        /// GetReportFileNameFromKey checks for null first.
        /// </summary>
        public static bool ReportIsKey(string requestedReport)
        {
            return requestedReport.StartsWith("@");
        }

        /// <summary>
        /// Removes every criterion this instance added earlier, then adds the new set, so stale
        /// values do not carry over between runs.
        /// </summary>
        public void SetCriteria(Criteria Criteria)
        {
            foreach (string CriterionName in Criterions)
            {
                ExportService.Criteria.Remove(CriterionName);
            }
            Criterions.Clear();

            this.AddCriteria(Criteria);
        }

        /// <summary>
        /// A null Criteria adds nothing; each criterion is passed with all its values under its
        /// name.
        /// </summary>
        private void AddCriteria(Criteria Criteria)
        {
            if (Criteria != null)
            {
                foreach (Criterion Criterion in Criteria)
                {
                    ExportService.Criteria.Add(Criterion.Name, Criterion.Values);
                    Criterions.Add(Criterion.Name);
                }
            }
        }

        /// <summary>
        /// Both Export and Run use the silent flag and read criteria from the site. Export writes a
        /// PDF to the given file, while Run shows the report in a window with no file name.
        /// </summary>
        public void Export(string Filename)
        {
            ExportFlags flags = ExportFlags.LoadCriteriaFromSite | ExportFlags.Silent;
            ExportService.Run(ExportType.Pdf, Filename, flags);
        }

        public void Run()
        {
            ExportFlags flags = ExportFlags.LoadCriteriaFromSite | ExportFlags.Silent;
            ExportService.Run(ExportType.Window, null, flags);
        }

        public IReportingEngineSite Site
        {
            get
            {
                return this.reportingEngineSite;
            }
            set
            {
                this.reportingEngineSite = value;
            }
        }

        /// <summary>
        /// Returns null for every identifier, so the engine gets no services from this host.
        /// </summary>
        public object GetService(Guid Identifier)
        {
            return null;
        }

        private IReportingEngineSite reportingEngineSite;

        private IExportService ExportService;
    }

}

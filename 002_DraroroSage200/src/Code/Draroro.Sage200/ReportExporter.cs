/*
 * Runs a report file through the reporting engine and writes the result as a PDF. All of the work
 * is done in the constructor, with name/value criteria passed in by the caller.
 */
using Sage.Accounting.Financials;
using Sage.Reporting.Engine.Integration;
using Sage.Utils;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Sage.Accounting.Reporting;
using Sage.Accounting;

namespace Draroro.Sage200
{
    public class ReportExporter : IReportingEngineHost
    {
        private IReportingEngineSite site;

        /// <summary>
        /// The export service is obtained through the Site property. Each pair is added as a
        /// criterion before the run, and a duplicate key is added again as given.
        /// </summary>
        public ReportExporter(string ReportFilename, string ExportFilename, List<KeyValuePair<string, object>> Criterions)
        {
            ReportingEngine re = new ReportingEngine();
            IReportingEngineSite engineSite = re.CreateInstance(this);

            IExportService exportService = Site.GetService(ServiceIdentifiers.Export) as IExportService;
            exportService.Load(ReportFilename);

            foreach (KeyValuePair<string, object> Criterion in Criterions)
            {
                exportService.Criteria.Add(Criterion.Key, Criterion.Value);
            }
            
            exportService.Run(ExportType.Pdf, ExportFilename, ExportFlags.None);
        }

        public IReportingEngineSite Site
        {
            get
            {
                return this.site;
            }
            set
            {
                this.site = value;
            }
        }

        /// <summary>
        /// Returns null for every identifier, so this host offers no services to the engine.
        /// </summary>
        public object GetService(Guid identifier)
        {
            return null;
        }
    }
}

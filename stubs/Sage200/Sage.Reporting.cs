// Stands in for Sage 200's reporting engine (Sage.Reporting.Engine.Integration) and its report lookup
// (Sage.Accounting.Reporting): a report file is loaded, criteria are set, and running it writes the export file, a
// one-page PDF listing the report and its criteria (or shows them in a window). Report files are looked for in the
// folder of their type under Sage's root (the data folder): Reports for .report, Layouts for .layout.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Sage.Reporting.Engine.Integration
{
    public interface IReportingEngineHost
    {
        IReportingEngineSite Site { get; set; }
        object GetService(Guid identifier);
    }

    public interface IReportingEngineSite
    {
        object GetService(Guid identifier);
    }

    public static class ServiceIdentifiers
    {
        public static readonly Guid Export = new Guid("8a5b4b6e-6f0e-4d3c-9d6a-0e3f5c1b2a01");
    }

    public enum ExportType { Pdf, Window }

    [Flags]
    public enum ExportFlags { None = 0, LoadCriteriaFromSite = 1, Silent = 2 }

    /// <summary>Criterion name → value(s) of the loaded report.</summary>
    public class ExportCriteria
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        public void Add(string name, object value) => _values[name] = value;
        public void Remove(string name) => _values.Remove(name);
        public IEnumerable<KeyValuePair<string, object>> All => _values;
    }

    public interface IExportService
    {
        ExportCriteria Criteria { get; }
        void Load(string reportFile);
        void Run(ExportType type, string filename, ExportFlags flags);
    }

    public class ReportingEngine
    {
        /// <summary>Creates an engine instance for the host and hands the host its site.</summary>
        public IReportingEngineSite CreateInstance(IReportingEngineHost host)
        {
            var site = new Site();
            host.Site = site;
            return site;
        }

        private class Site : IReportingEngineSite
        {
            private readonly ExportService _export = new ExportService();
            public object GetService(Guid identifier) => identifier == ServiceIdentifiers.Export ? _export : null;
        }

        private class ExportService : IExportService
        {
            private string _report;

            public ExportCriteria Criteria { get; } = new ExportCriteria();

            public void Load(string reportFile)
            {
                if (!File.Exists(reportFile)) throw new FileNotFoundException("The report file does not exist.", reportFile);
                _report = reportFile;
            }

            public void Run(ExportType type, string filename, ExportFlags flags)
            {
                if (_report == null) throw new InvalidOperationException("No report has been loaded.");
                var lines = new List<string> { "Report: " + Path.GetFileName(_report) };
                foreach (KeyValuePair<string, object> criterion in Criteria.All)
                    lines.Add(criterion.Key + ": " + (criterion.Value is IEnumerable values && !(criterion.Value is string) ? string.Join(", ", values.Cast<object>()) : Convert.ToString(criterion.Value)));
                // The report file is only checked for existence and its contents are never read,
                // so the output is only its file name and criteria, whatever the report holds.
                // Sage's engine lays out the report itself.
                if (type == ExportType.Pdf)
                    File.WriteAllBytes(filename, Pdf(lines));
                else
                    new Form { Text = Path.GetFileName(_report), Controls = { new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, Text = string.Join(Environment.NewLine, lines) } } }.Show();
            }

            /// <summary>A one-page PDF showing the lines.</summary>
            private static byte[] Pdf(List<string> lines)
            {
                var text = new StringBuilder("BT /F1 11 Tf 50 800 Td 14 TL");
                foreach (string line in lines)
                    text.Append(" (").Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '");
                text.Append(" ET");
                string[] objects =
                {
                    "<< /Type /Catalog /Pages 2 0 R >>",
                    "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                    "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                    "<< /Length " + text.Length + " >>\nstream\n" + text + "\nendstream",
                    "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                };
                var pdf = new StringBuilder("%PDF-1.4\n");
                var offsets = new List<int>();
                for (int i = 0; i < objects.Length; i++)
                {
                    offsets.Add(pdf.Length);
                    pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
                }
                int xref = pdf.Length;
                pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
                foreach (int offset in offsets) pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
                pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
                return Encoding.ASCII.GetBytes(pdf.ToString());
            }
        }
    }
}

namespace Sage.Accounting.Reporting
{
    public static class ReportHelper
    {
        /// <summary>The folder name of a report file's type: Layouts for .layout files, else Reports.</summary>
        public static string GetFileType(string reportFileName) =>
            string.Equals(Path.GetExtension(reportFileName), ".layout", StringComparison.OrdinalIgnoreCase) ? "Layouts" : "Reports";

        public static List<string> GetReportPaths(string fileType) => new List<string> { Path.Combine(Sage.Accounting.Application.RootPath, fileType) };
    }

    public class ReportKey
    {
        public string FileName { get; set; }
    }

    /// <summary>Reports known by key: the key names a .report file of the Reports folder.</summary>
    public class ReportKeys
    {
        public ReportKey this[string key]
        {
            get
            {
                string file = key + ".report";
                return ReportHelper.GetReportPaths("Reports").Any(p => File.Exists(Path.Combine(p, file))) ? new ReportKey { FileName = file } : null;
            }
        }
    }

    public class ReportKeysFactory
    {
        public static ReportKeysFactory Factory { get; } = new ReportKeysFactory();
        public ReportKeys CreateNew() => new ReportKeys();
    }

    public class Criterion
    {
        public string Name { get; set; }
        public object Values { get; set; }
    }

    public class Criteria : List<Criterion>
    {
        /// <summary>Adds a new, empty criterion.</summary>
        public Criterion Add()
        {
            var criterion = new Criterion();
            Add(criterion);
            return criterion;
        }
    }
}

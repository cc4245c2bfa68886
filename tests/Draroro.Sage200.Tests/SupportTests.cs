using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Draroro.Sage200.Tests
{
    /// <summary>The add-on's support pieces: reports, logs, options, progress.</summary>
    public class SupportTests
    {
        [Fact]
        public void Report_exporter_writes_the_export_file_with_its_criteria()
        {
            using (Company company = new Company())
            {
                string report = Path.Combine(company.Folder, "Aged Debtors.report");
                File.WriteAllText(report, "<Report />");
                string pdf = Path.Combine(company.Folder, "aged.pdf");

                new ReportExporter(report, pdf, new List<KeyValuePair<string, object>> { new KeyValuePair<string, object>("Customer", "ABC001") });

                string written = File.ReadAllText(pdf);
                Assert.StartsWith("%PDF", written);
                Assert.Contains("Customer: ABC001", written);
            }
        }
    }
}

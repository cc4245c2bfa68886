/*
 * Prints a PDF by running the executable whose path comes from a local-machine registry key,
 * passing an argument string built from the file name and printer name, with the PDF's folder as
 * working directory. Before each print, one static background process of that executable is
 * started, or restarted if it has exited, and then reused across all instances.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Printing;
using Microsoft.Win32;
using Draroro;

namespace Draroro.PDF
{
	public class FilePrinter
	{
        private string _fileName;
        private string _folder;
        private string _pdfFullFilePath;
        private string _printerName;

        /// <summary>
        /// Static, so every FilePrinter shares this one background process.
        /// </summary>
        private static Process AcrobatProcess;

        private readonly string _acroBatPath;

		public FilePrinter( string pdfFilePath = "",  string printerName = "")
		{
            // Empty defaults skip the setters, so no file check or print-queue lookup runs.
            if (pdfFilePath != string.Empty)
			    PdfFullFilePath = pdfFilePath;
            if(printerName != string.Empty)
                PrinterName = printerName;

			_acroBatPath = GetAcrobatExePath();
		}

		public string PdfFullFilePath
		{
			get {return _pdfFullFilePath; }
			set {
					if (!File.Exists(value))
						throw new InvalidOperationException(string.Format(ResourceStrings.GetString(35856), value));

                    // Name and folder are kept apart because Print passes only the name and runs
                    // inside the folder.
                    _fileName = Path.GetFileName(value);
                    _folder   = Path.GetDirectoryName(value);
					_pdfFullFilePath = value;
				}
		}

        public string PrinterName
        {
            get
            {
                // Assigning through the setter means the fallback name is also matched against the
                // local print queues.
                if (string.IsNullOrEmpty(_printerName))
                    PrinterName = ResourceStrings.GetString(35955);
                return _printerName;
            }
            set
            {
                if (_printerName == value) return;

                using (var printServer = new LocalPrintServer())
                {
                    var printQueue = printServer.GetPrintQueues()
                        .FirstOrDefault(p => p.FullName == value);

                    // An unmatched name falls back to the default queue, so _printerName only ever
                    // holds a real queue's full name.
                    _printerName = printQueue == null ? printServer.DefaultPrintQueue.FullName : printQueue.FullName;
                }
            }
        }

		/// <summary>
		/// Print the file and wait for it to exit, hard kill if not responsive
		/// </summary>
		/// <param name="milliseconds">If the process does not exit in the specified amount of milliseconds then hard kill it (-1 wait forever)</param>
		public void Print(int milliseconds = -1)
		{
			if (string.IsNullOrEmpty(PdfFullFilePath))
				throw new NullReferenceException(ResourceStrings.GetString(35947));

			PrepareForPrintProcess();

			var arguments = string.Format(ResourceStrings.GetString(35916),
							_fileName, PrinterName);

            // With UseShellExecute false, FileName must be the executable path itself; on timeout
            // the process is killed, and -1 waits without limit.
            var proc = Process.Start(new ProcessStartInfo
			{
				FileName = _acroBatPath,
				Arguments = arguments,
                CreateNoWindow = true,
                ErrorDialog = false,
                UseShellExecute = false,
				WorkingDirectory = _folder
			});

			// wait to exit 
			if (! proc.WaitForExit(milliseconds))
				proc.Kill();
		}

		private void PrepareForPrintProcess()
		{
			// If the shared process is still running, return at once without waiting for idle.
			if (ReferenceEquals(AcrobatProcess, null))
			{
				AcrobatProcess = Process.Start(_acroBatPath);
			}else if (AcrobatProcess.HasExited)
			{
				var previousProcess = AcrobatProcess;
				previousProcess.Dispose();
				AcrobatProcess = null;
				AcrobatProcess = Process.Start(_acroBatPath);
			}
			else
			{
				return;
			}

			if (!ReferenceEquals(AcrobatProcess, null))
			{
				AcrobatProcess.WaitForInputIdle();
			}
		}

		private static string GetAcrobatExePath()
		{
			// Reads the key's default (unnamed) value; a missing key throws instead.
			using (var rk = Registry.LocalMachine.OpenSubKey(string.Format(ResourceStrings.GetString(36029), ResourceStrings.GetString(36017), ResourceStrings.GetString(36093))))
				if (rk != null)
					return rk.GetValue(string.Empty).ToString();

			throw new Exception(string.Format(ResourceStrings.GetString(36080), ResourceStrings.GetString(36093)));
		}
	}
}

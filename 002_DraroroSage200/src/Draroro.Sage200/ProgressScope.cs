/*
 * Reports the progress of a long operation either to a caller-supplied IProgress sink or, when
 * none is given, to a ProgressHelper indicator that it creates and owns. Show starts a run with a
 * total. Update, Increment and Set then advance it, and all of them share the total, the done
 * count and the last message. Pump keeps a running Windows Forms message loop responsive, and
 * Dispose releases the indicator.
 */
using System;
using System.Diagnostics;
using Sage.Accounting;
using Sage.Common.Controls;

namespace Draroro.Sage200
{
    public class ProgressInfo
    {
        public string Message;
        public int? Percent;

        public ProgressInfo() { }
        public ProgressInfo(string message, int? percent = null)
        {
            Message = message;
            Percent = percent;
        }
    }

    public sealed class ProgressScope : IDisposable
    {
        /// <summary>
        /// Pump handles window messages at most once per this many milliseconds.
        /// </summary>
        private const int uiPulseMs = 50;
        /// <summary>
        /// Minimum gap between Increment reports in sink mode; the indicator receives every
        /// increment.
        /// </summary>
        private const int reportMs = 50;
        private readonly ProgressHelper indicator;
        private readonly IProgress<ProgressInfo> reporter;
        private readonly Stopwatch pumpWatch = Stopwatch.StartNew();
        private readonly Stopwatch reportWatch = Stopwatch.StartNew();
        private string lastMessage;
        /// <summary>
        /// Percent is done * 100 / total with integer division, so 3 of 8 gives 37; a total of zero
        /// or less reports no percent.
        /// </summary>
        private int total;
        private int done;

        public ProgressScope(IProgress<ProgressInfo> progress)
        {
            reporter = progress;
            // Exactly one of reporter and indicator is non-null, and every method writes to
            // whichever one exists.
            if (progress == null)
                indicator = new ProgressHelper();
        }

        public void Show(int Total, string Message)
        {
            total = Total;
            lastMessage = Message;
            done = 0;
            indicator?.ShowProgressIndicator(Total, Message);
            reporter?.Report(new ProgressInfo(Message, Total > 0 ? 0 : default(int?)));
        }
        public void Update(string Message)
        {
            lastMessage = Message;
            indicator?.UpdateProgressIndicator(Message);
            reporter?.Report(new ProgressInfo(Message, total > 0 ? (done * 100 / total) : default(int?)));
        }
        public void Increment()
        {
            done++;
            if (indicator != null)
                indicator.IncrementProgressIndicator();
            else
            {
                // The first and last increments are always reported; any other increment within 50
                // ms of the previous report is dropped, although done still counts it.
                if (done != 1 && done != total && reportWatch.ElapsedMilliseconds < reportMs)
                    return;
                
                reportWatch.Restart();
            }
            reporter?.Report(new ProgressInfo($"{lastMessage} ({done} of {total})", total > 0 ? (done * 100 / total) : default(int?)));
        }
        public void Set(int Done, string Message)
        {
            lastMessage = Message;
            if (indicator != null)
            {
                // The indicator only steps forward one increment at a time, so it is advanced step
                // by step; a Done below the current count leaves done unchanged here, while sink
                // mode sets it directly.
                while (done < Done)
                {
                    indicator.IncrementProgressIndicator();
                    done++;
                }
                indicator.UpdateProgressIndicator(Message);
            }
            else
                done = Done;

            reporter?.Report(new ProgressInfo(Message, total > 0 ? (done * 100 / total) : default(int?)));
        }

        public void Pump()
        {
            if (pumpWatch.ElapsedMilliseconds < uiPulseMs) return;
            pumpWatch.Restart();
            if (System.Windows.Forms.Application.MessageLoop)
                System.Windows.Forms.Application.DoEvents();
        }

        public void Dispose() => indicator?.Dispose();
    }
}

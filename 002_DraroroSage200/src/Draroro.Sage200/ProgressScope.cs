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
        private const int uiPulseMs = 50;
        private const int reportMs = 50;
        private readonly ProgressHelper h;
        private readonly IProgress<ProgressInfo> p;
        private readonly Stopwatch w1 = Stopwatch.StartNew();
        private readonly Stopwatch w2 = Stopwatch.StartNew();
        private string lastMessage;
        private int total;
        private int done;

        public ProgressScope(IProgress<ProgressInfo> progress)
        {
            p = progress;
            if (progress == null)
                h = new ProgressHelper();
        }

        public void Show(int Total, string Message)
        {
            total = Total;
            lastMessage = Message;
            done = 0;
            h?.ShowProgressIndicator(Total, Message);
            p?.Report(new ProgressInfo(Message, Total > 0 ? 0 : default(int?)));
        }
        public void Update(string Message)
        {
            lastMessage = Message;
            h?.UpdateProgressIndicator(Message);
            p?.Report(new ProgressInfo(Message, total > 0 ? (done * 100 / total) : default(int?)));
        }
        public void Increment()
        {
            done++;
            if (h != null)
                h.IncrementProgressIndicator();
            else
            {
                if (done != 1 && done != total && w2.ElapsedMilliseconds < reportMs)
                    return;
                
                w2.Restart();
            }
            p?.Report(new ProgressInfo($"{lastMessage} ({done} of {total})", total > 0 ? (done * 100 / total) : default(int?)));
        }
        public void Set(int Done, string Message)
        {
            lastMessage = Message;
            if (h != null)
            {
                while (done < Done)
                {
                    h.IncrementProgressIndicator();
                    done++;
                }
                h.UpdateProgressIndicator(Message);
            }
            else
                done = Done;

            p?.Report(new ProgressInfo(Message, total > 0 ? (done * 100 / total) : default(int?)));
        }

        public void Pump()
        {
            if (w1.ElapsedMilliseconds < uiPulseMs) return;
            w1.Restart();
            if (System.Windows.Forms.Application.MessageLoop)
                System.Windows.Forms.Application.DoEvents();
        }

        public void Dispose() => h?.Dispose();
    }
}

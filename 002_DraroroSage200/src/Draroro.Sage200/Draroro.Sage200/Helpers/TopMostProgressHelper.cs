/*
 * Keeps the Sage progress window above other windows while this helper lives: the constructor
 * saves the form's TopMost setting and forces it on, and Dispose restores it before base disposal.
 */
using System;
using Sage.Accounting;
using Sage.Accounting.Common.Progress;
using System.Windows.Forms;

namespace Draroro.Sage200.Helpers
{
    

    public class TopMostProgressHelper : ProgressHelper, IDisposable
    {
        private readonly Form progressIndicator;
        private readonly bool originalTopMost;
        
        public TopMostProgressHelper()
        {
            // If the indicator is not a Form, nothing is changed or restored.
            progressIndicator = ProgressIndicator as Form;
            if (progressIndicator != null)
            {
                originalTopMost = progressIndicator.TopMost;
                progressIndicator.TopMost = true;
            }
        }

        /// <summary>
        /// Hides the base Dispose, so calls through a ProgressHelper reference skip the restore.
        /// </summary>
        public new void Dispose()
        {
            // this progress indicator may have been used/disposed elsewhere, ensure it is not disposed
            if (progressIndicator != null)
            {
                if (!progressIndicator.IsDisposed)
                {
                    progressIndicator.TopMost = originalTopMost;
                }
            }
            base.Dispose();
        }
    }
}

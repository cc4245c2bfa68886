/*
 * Shows a message box with the URN of a posted trading instrument after a successful save, but
 * only when the form's flag is set in the stored settings. The constructor checks that flag
 * against the settings bitmask and, if it is set, attaches a handler to the form's EndSave event.
 * The handler reads the form's first bound object.
 */
using Sage.Accounting.TradeLedger;
using Sage.Common.Amendability;
using System;
using System.Windows.Forms;

namespace Draroro.Sage200.Customisations.Trading
{
    public class ShowURNAfterPosting
    {
        #region Private Fields

        /// <summary>
        /// Kept so the EndSave handler can reach the form's bound objects after the constructor
        /// returns.
        /// </summary>
        AmendableForm amendableForm;

        #endregion

        #region Constructors

        public ShowURNAfterPosting(AmendableForm Form, ShowURNsEnum ShowURNForm)
        {
            amendableForm = Form;

            // Check to see if showing URNs has been enabled for this form

            if ((QUAVONEXSettings.Fetch().ShowUrnsAfterPostingValue & (int)ShowURNForm) != (int)ShowURNForm)
            {
                // All bits of the flag must be set in the settings mask, e.g. mask 5 with flag 2
                // gives 0, which is not 2, so no handler is attached and nothing is shown.
                return;
            }

            // Hook up Form Events
            Form.EndSave += new EndSaveHandler(Form_EndSave);
        }

        #endregion

        #region Private Methods

        private void Form_EndSave(bool success)
        {
            try
            {
                if (!success)
                {
                    return;
                }

                // Only the first bound object is examined; if it is not a trading instrument the
                // handler exits without a message.
                var Instrument = amendableForm.BoundObjects[0] as Sage.Accounting.TradeLedger.TradingInstrument;

                if (Instrument == null)
                {
                    return;
                }

                System.Windows.Forms.MessageBox.Show(string.Format("Posting successful with URN {0}", Instrument.PostingReference.URN), "Generated URN", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // Any exception, including one from reading the URN, is passed to Utils.Alert
                // instead of leaving the EndSave handler.
                Utils.Alert(ex);
            }
        }

        #endregion
    }
}

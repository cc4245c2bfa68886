using System;
using System.Linq;
using System.Windows.Forms;
using Draroro.Sage200.Forms;
using Draroro.Sage200.Licensing;
using Draroro.Sage200.Models.MessageTypes;
using Sage.Common.Amendability;
using Xunit;

namespace Draroro.Sage200.Tests
{
    /// <summary>The add-on's start in the desktop: screen registrations, the messaging hub, the licence gate.</summary>
    public class StartTests
    {
        [Fact]
        public void OpeningARegisteredSageScreenCallsItsHandler()
        {
            AmendableForm amended = null;
            // Registered before the screen is built. Showing the screen must pass the handler an
            // AmendableForm whose underlying control is that screen.
            FormController.Register(typeof(Sage.MMS.SOP.ArchiveSOPHistoryForm), (o, e) => amended = (AmendableForm)o);

            using (var screen = new Sage.MMS.SOP.ArchiveSOPHistoryForm())
            {
                screen.Show();
                Assert.Same(screen, amended?.UnderlyingControl);
            }
        }

        [Fact]
        public void MessagingHubHandsAMessageToItsSubscribers()
        {
            // With no subscriber, Ask returns null rather than an answer.
            Assert.Null(SalesLineRestrictionMessage.Ask(this, new SalesLineRestrictionEventArgs { StockItemCode = "A" }));

            // The subscriber cancels only for the code BANNED, and Refused reports that cancel.
            Draroro.Sage200.Messaging.Subscribe(typeof(SalesLineRestrictionMessage),
                new Action<SalesLineRestrictionMessage>(m => m.EventArgs.Cancel = m.EventArgs.StockItemCode == "BANNED"));

            Assert.False(SalesLineRestrictionMessage.Ask(this, new SalesLineRestrictionEventArgs { StockItemCode = "A" }).Refused);
            Assert.True(SalesLineRestrictionMessage.Ask(this, new SalesLineRestrictionEventArgs { StockItemCode = "BANNED" }).Refused);
        }

        [Fact]
        public void LicenceCheckRefusesWhenNoLicenceIsStored()
        {
            using (new Company())
            {
                QUAVONEXLicense.Refresh();
                // With no licence stored, the check throws rather than returning false.
                var refusal = Assert.Throws<Draroro.Sage200.Licensing.LicenseException>(() => Licensing.Licensing.Licensed(LicenseTypeEnum.BatchStockTransfer));
                Assert.Contains("not licensed", refusal.Message);
            }
        }

        [Fact]
        public void EnteredLicenceIsStoredAndStillChecked()
        {
            using (new Company())
            using (var form = new EnterLicenseForm())
            {
                form.Show();
                form.Controls.Find("licenseBox", true)[0].Text = "not-a-licence";
                ((Button)form.Controls.Find("btnOk", true)[0]).PerformClick();

                Assert.Equal(DialogResult.OK, form.DialogResult);
                // The entered text is stored as typed even though it is not a valid licence. After
                // a refresh, the check still refuses.
                Assert.Equal("not-a-licence", QUAVONEXLicenses.Fetch().License);
                QUAVONEXLicense.Refresh();
                Assert.Throws<Draroro.Sage200.Licensing.LicenseException>(() => Licensing.Licensing.Licensed(LicenseTypeEnum.BatchStockTransfer));
            }
        }

        [Fact]
        public void LicenceRefreshIsRefusedRecordedAndNotRetriedWithinSixHours()
        {
            using (new Company())
            {
                // The first refresh throws a DataException. Its message and the time of the
                // attempt are recorded.
                var refusal = Assert.Throws<System.Data.DataException>(() => QUAVONEXLicense.CheckDownloadNewLicense());

                QUAVONEXLicense record = QUAVONEXLicenses.Fetch();
                Assert.Equal(refusal.Message, record.LastRefreshResponse);
                Assert.True((DateTime.Now - record.LastRefreshAttempt).TotalMinutes < 1);

                // A second call soon after does not try again, so it returns without throwing.
                QUAVONEXLicense.CheckDownloadNewLicense();
            }
        }
    }
}

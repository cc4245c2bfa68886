/*
 * Sets the right type on sales ledger links to SOP orders. CheckTypes reads a view that joins each
 * link to its ledger transaction, turns receipt links on payment transactions into payment links,
 * and sets a flag in the settings. All of these writes are committed in one transaction. The
 * collection class adds typed indexer, First and Owner members.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Draroro.Sage200.Views;
using Sage.Accounting.TradeLedger;
using Sage.ObjectStore;

namespace Draroro.Sage200
{
    /// <summary>
    /// A sales ledger transaction (receipt, payment or variance) linked to a SOP order
    /// </summary>
    public class TLTDSOPLinkedTransaction : PersistentTLTDSOPLinkedTransaction
    {
        #region Constructors
        public TLTDSOPLinkedTransaction() : base() { }

        public TLTDSOPLinkedTransaction(ConnectionData connectionData, Type metaDataType) : base(connectionData, metaDataType) { }
        #endregion
    }

    [DataContract(IsReference = true, Namespace = "http://schemas.sage.com/sage200/2011/")]
    public class TLTDSOPLinkedTransactions : PersistentTLTDSOPLinkedTransactions
    {
        #region Methods
        /// <summary>
        /// Links made before the link type was kept all read as receipts: type those whose ledger transaction is a payment,
        /// then note in the settings that it has been done
        /// </summary>
        public static void CheckTypes()
        {
            // The changed links and the settings flag are committed together, so the flag is never
            // saved without the links being retyped.
            using (PersistentObjectTransaction Transaction = new PersistentObjectTransaction())
            {
                SLLinkedTransactionTypeViews Views = new SLLinkedTransactionTypeViews();
                Views.Find();
                foreach (SLLinkedTransactionTypeView View in Views)
                {
                    // Only a link that is still typed as a receipt and sits on a payment
                    // transaction is changed. Every other combination is left as it is.
                    if ((long)View.SYSTraderTranTypeID != (long)TradingAccountEntryTypeEnum.tatPayment || (long)View.LinkedTransactionTypeDbKey != (long)LinkedTransactionTypeEnum.Receipt)
                        continue;

                    TLTDSOPLinkedTransaction Link = new TLTDSOPLinkedTransaction();
                    // Read returns false when the link row no longer exists, and that row is
                    // skipped.
                    if (Link.Read(View.TLTDSOPLinkedTransactionID))
                    {
                        Link.LinkedTransactionTypeDbKey = (long)LinkedTransactionTypeEnum.Payment;
                        Link.Update();
                    }
                }

                // Fetch may insert the settings record here if it does not exist yet.
                QUAVONEXSetting Settings = QUAVONEXSettings.Fetch();
                Settings.LinkedTransTypesUpdated = true;
                Settings.Update();
                Transaction.Commit();
            }
        }
        #endregion

        #region Properties
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new virtual TLTDSOPLinkedTransaction this[int index] { get { return (TLTDSOPLinkedTransaction)base[index]; } set { base[index] = value; } }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override PersistentObject Owner {
            get {
                if (Query.Owner == null)
                    Query.Owner = new TLTDSOPLinkedTransaction();
                return Query.Owner; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new virtual TLTDSOPLinkedTransaction First { get { return (TLTDSOPLinkedTransaction)base.First; } }
        #endregion
    }
}

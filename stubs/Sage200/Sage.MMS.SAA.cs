// Stands in for Sage 200's System Administration client (Sage.MMS.SAA.Client) that the API plug-in's Connector and the
// Web API site's probe sign in through, the session context it sets, and the data model (Sage.Accounting.DataModel)
// the plug-in binds per company. A sign-on is a session of this process; its companies are the <Company>.db files of
// the data folder, numbered in name order; connecting a session to one points the object store at its file.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace Sage.MMS.SAA.Client
{
    public class LogonFlags
    {
        public bool UnattendedMode { get; set; }
    }

    public enum SessionSourceEnum
    {
        SSE_AccountingSystemManager
    }

    public class Company
    {
        public int TenantID { get; set; }
        public int CompanyNumber { get; set; }
        public string CompanyName { get; set; }
    }

    public static class SAAClientAPI
    {
        private class SAASession
        {
            public string SessionID;
            public Company Company;
        }

        private static readonly object Lock = new object();
        private static readonly Dictionary<string, SAASession> Sessions = new Dictionary<string, SAASession>();
        private static SAASession _current;

        /// <summary>Signs on as the account this process runs under: a new session, made the current one.</summary>
        public static void Logon(LogonFlags Flags, SessionSourceEnum Source)
        {
            lock (Lock)
            {
                var session = new SAASession { SessionID = Guid.NewGuid().ToString() };
                Sessions[session.SessionID] = session;
                MakeCurrent(session);
            }
        }

        /// <summary>The companies of the data folder: one tenant, numbered from 1 in name order.</summary>
        public static List<Company> CompaniesGetAll()
        {
            Current();
            var application = new Sage.Accounting.Application();
            application.Connect();
            return application.Companies.Select((c, i) => new Company { TenantID = 1, CompanyNumber = i + 1, CompanyName = c.Name }).ToList();
        }

        public static void ConnectCompany(int TenantID, int CompanyNumber, SessionSourceEnum Source)
        {
            lock (Lock)
            {
                SAASession session = Current();
                session.Company = CompaniesGetAll().FirstOrDefault(c => c.TenantID == TenantID && c.CompanyNumber == CompanyNumber)
                    ?? throw new ApplicationException("Company " + CompanyNumber + " does not exist.");
                MakeCurrent(session);
            }
        }

        /// <summary>Makes a signed-on session (and its company) the current one; false when there is no such session.</summary>
        public static bool SetSessionContext(string SessionID)
        {
            lock (Lock)
            {
                if (SessionID == null || !Sessions.TryGetValue(SessionID, out SAASession session)) return false;
                MakeCurrent(session);
                return true;
            }
        }

        public static void DisconnectCompany()
        {
            lock (Lock)
            {
                Current().Company = null;
                MakeCurrent(_current);
            }
        }

        public static void Logoff()
        {
            lock (Lock)
            {
                Sessions.Remove(Current().SessionID);
                _current = null;
                Sage.Common.Contexts.SessionContextValues.SessionID = null;
                new Sage.Accounting.Application().Disconnect();
            }
        }

        private static SAASession Current() => _current ?? throw new ApplicationException("Not logged on to Sage 200.");

        private static void MakeCurrent(SAASession session)
        {
            _current = session;
            Sage.Common.Contexts.SessionContextValues.SessionID = session.SessionID;
            var application = new Sage.Accounting.Application();
            application.Connect();
            application.ActiveCompany = session.Company == null ? null : application.Companies.FirstOrDefault(c => c.Name == session.Company.CompanyName);
        }
    }
}

namespace Sage.Common.Contexts
{
    public static class SessionContextValues
    {
        /// <summary>The current SAA session.</summary>
        public static string SessionID { get; internal set; }
    }
}

namespace Sage.Accounting.DataModel
{
    /// <summary>The data model of the connected company: its open connection.</summary>
    public class DataContext : IDisposable
    {
        public DataContext(DbConnection Connection)
        {
            this.Connection = Connection;
        }

        public DbConnection Connection { get; }

        public void Dispose() => Connection.Dispose();
    }

    // The data model's entities: rows of the company's documents, items and posted transactions as the plug-in's list
    // models copy them.

    public class SOPOrderReturn
    {
        public long SOPOrderReturnID { get; set; }
        public string CustomerAccountNumber { get; set; }
        public string CustomerAccountName { get; set; }
        public string DocumentNo { get; set; }
        public string CustomerDocumentNo { get; set; }
        public DateTime DocumentDate { get; set; }
        public DateTime RequestedDeliveryDate { get; set; }
        public DateTime PromisedDeliveryDate { get; set; }
        public decimal TotalNetValue { get; set; }
        public decimal TotalTaxValue { get; set; }
        public decimal TotalGrossValue { get; set; }
    }

    public class POPOrderReturn
    {
        public long POPOrderReturnID { get; set; }
        public long DocumentTypeID { get; set; }
        public string DocumentTypeName { get; set; }
        public string DocumentNo { get; set; }
        public DateTime? DocumentDate { get; set; }
        public long DocumentStatusID { get; set; }
        public string DocumentStatusName { get; set; }
        public string SupplierDocumentNo { get; set; }
        public string SupplierAccountNumber { get; set; }
        public string SupplierAccountName { get; set; }
        public DateTime? RequestedDeliveryDate { get; set; }
        public decimal TotalNetValue { get; set; }
        public decimal TotalTaxValue { get; set; }
        public decimal TotalGrossValue { get; set; }
        public long ReceiptReturnStatusID { get; set; }
        public long InvoiceCreditStatusID { get; set; }
        public long CancelledStatusID { get; set; }
        public DateTime DateTimeCreated { get; set; }
        public DateTime DateTimeUpdated { get; set; }
    }

    public class StockItem
    {
        public long? ItemID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }

    /// <summary>A posted trading transaction, as both ledgers' entities hold it.</summary>
    public abstract class PostedTran
    {
        public long UniqueReferenceNumber { get; set; }
        public string URN { get; set; }
        public string TransactionTypeName { get; set; }
        public string TransactionTypeShortName { get; set; }
        public string TransactionReference { get; set; }
        public string SecondReference { get; set; }
        public DateTime TransactionDate { get; set; }
        public DateTime DueDate { get; set; }
        public DateTime PostedDate { get; set; }
        public decimal NetValue { get; set; }
        public decimal TaxValue { get; set; }
        public decimal BaseGrossValue { get; set; }
        public decimal GoodsValueInAccountCurrency { get; set; }
        public decimal AllocatedValue { get; set; }
        public decimal OutstandingValue { get; set; }
        public string AllocationStatus { get; set; }
        public bool IsOutstanding { get; set; }
        public string QueryCode { get; set; }
        public string CurrencyISOCode { get; set; }
        public string UserName { get; set; }
    }

    public class SLPostedCustomerTran : PostedTran
    {
        public long SLPostedCustomerTranID { get; set; }
        public string CustomerAccountNumber { get; set; }
    }

    public class PLPostedSupplierTran : PostedTran
    {
        public long PLPostedSupplierTranID { get; set; }
        public string SupplierAccountNumber { get; set; }
    }
}

/*
 * Reverses posted sales ledger entries whose URNs are listed in a text file, one per line. Process
 * calls Run, which calls Execute, and then returns the collected Errors. Receipts and payments get
 * a reverse bank settlement instrument; invoices and credit notes get a reverse notification
 * instrument, and each instrument is saved with Update. A line that raises ApplicationException is
 * recorded as a GenericError holding the raw line text, and processing moves on to the next line.
 */
using Sage.Accounting.PurchaseLedger;
using Sage.Accounting.SalesLedger;
using Sage.Accounting.TradeLedger;
using System;
using System.Collections.Generic;
using Draroro.Sage200.Models;

namespace Draroro.Sage200.Coordinators.SalesLedger
{
  public class ReverseTransactionsCoordinator : ProgressCoordinator
  {
    private string Filename;
    public int LineCount { get; private set; }
    public ReverseTransactionsCoordinator(string Filename)
    {
      this.Filename = Filename;
    }
    protected override string Title => "Reverse Transactions";

    public List<GenericError> Process()
    {
      Run();
      return Errors;
    }

    protected override void Execute()
    {
      List<GenericError> errors = new List<GenericError>();
      // Errors points to this list before the loop starts, so failures are added as they happen.
      Errors = errors;

      int count = 0;
      string[] lines = System.IO.File.ReadAllLines(Filename);
      // Every line counts, blank ones included.
      LineCount = lines.Length;

      using (var scope = CreateScope())
      {
        scope.Show(lines.Length, "Processing Transactions");
        foreach (string t in lines)
        {
          // The check is given the lines handled so far and the total line count.
          this.ThrowIfCancelled(count, lines.Length);
          scope.Increment();
          scope.Pump();

          count++;

          try
          {
            // Any line that does not parse as a long, such as "x1" or an empty line, becomes an
            // "Invalid file import" error.
            if (!long.TryParse(t, out long URN))
              throw new ApplicationException("Invalid file import");

            var Entry = PostedSalesAccountEntryFactory.Factory.FetchByURN(URN);

            // A URN with no posted entry is reported with its number and skipped.
            if (Entry == null)
              throw new ApplicationException($"Could not find transaction {URN}");
            
            // Entries of any other type are left unchanged and produce no error.
            switch (Entry.EntryType)
            {
              case Sage.Accounting.TradingAccountEntryTypeEnum.tatReceipt:
              case Sage.Accounting.TradingAccountEntryTypeEnum.tatPayment:
                var BankInstrument = (Sage.Accounting.Common.Instrument)Entry.CreateReverseBankSettlementInstrument();
                BankInstrument.Update();
                break;
              case Sage.Accounting.TradingAccountEntryTypeEnum.tatInvoice:
              case Sage.Accounting.TradingAccountEntryTypeEnum.tatCreditNote:
                var NotificationInstrument = (Sage.Accounting.Common.Instrument)Entry.CreateReverseNotificationInstrument();
                NotificationInstrument.Update();
                break;
            }
          }
          catch (ApplicationException ex)
          {
            errors.Add(new GenericError(t, ex.Message));
          }

        }
      }
    }
  }
}

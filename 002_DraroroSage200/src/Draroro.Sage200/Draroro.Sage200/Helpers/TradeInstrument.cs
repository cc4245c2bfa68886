/*
 * Collects a trader, references, dates, an exchange rate and a list of analysis lines. Post writes
 * these onto a Sage trading instrument as one nominal row per line, one tax row per tax code via
 * TaxSummary, project costing rows where needed, and currency rates, and then validates and
 * updates it. Callers fill Analysis and the fields first. Post reuses the instrument's existing
 * first nominal and tax rows and appends more. Project costing lines need
 * projectCostingCoordinator to be set.
 */
using System;
using Sage.Accounting.Common;
using Sage.Accounting.TradeLedger;
using System.Collections.Generic;
using Sage.ObjectStore;
using Sage.Accounting.ProjectCosting;
using Sage.Accounting.ProjectCosting.Integration;
using Sage.Accounting;
using Sage.Accounting.SystemManager;

namespace Draroro.Sage200.Helpers
{
    public abstract class TradeInstrument : IDisposable
    {
        /// <summary>
        /// Created once in the constructor and exposed through Analysis, so callers add lines to
        /// the same list that Post reads.
        /// </summary>
        private List<InstrumentAnalysisItem> analysis;
        public PCProjectPurchaseAnalysisCoordinator projectCostingCoordinator
        {
            get;
            set;
        }
        public TradingInstrument Instrument
        {
            get;
            set;
        }
        public Trader Trader
        {
            get;
            set;
        }
        public string InstrumentNo
        {
            get;
            set;
        }
        public string SecondReferenceNo
        {
            get;
            set;
        }
        public DateTime InstrumentDate
        {
            get;
            set;
        }
        /// <summary>
        /// When left at DateTime.MinValue, DueDate counts as unset and the instrument keeps its own
        /// due date.
        /// </summary>
        public DateTime DueDate
        {
            get;
            set;
        }
        public decimal ExchangeRateToBase
        {
            get;
            set;
        }
        /// <summary>
        /// Only the list and the instrument are set here; Trader must be assigned before Post,
        /// which reads Trader.Reference and Trader.TradingAccount.
        /// </summary>
        public TradeInstrument(TradingInstrument Instrument)
        {
            analysis = new List<InstrumentAnalysisItem>();
            this.Instrument = Instrument;
        }
        public TradeInstrument(TradingInstrument Instrument, Trader Trader, string InstrumentNo, string SecondReferenceNo, DateTime InstrumentDate) : this(Instrument)
        {
            this.Trader = Trader;
            this.InstrumentNo = InstrumentNo;
            this.SecondReferenceNo = SecondReferenceNo;
            this.InstrumentDate = InstrumentDate;
        }

        public List<InstrumentAnalysisItem> Analysis
        {
            get
            {
                return analysis;
            }
        }

        public virtual PostedTradingAccountEntry Post()
        {
            Instrument.Trader = Trader;
            Instrument.InstrumentNo = InstrumentNo;
            Instrument.SecondReferenceNo = SecondReferenceNo;
            Instrument.InstrumentDate = InstrumentDate;
            if(DueDate != DateTime.MinValue)
            {
                Instrument.DueDate = DueDate;
            }
            // Built before any rows are written, so each distinct tax code yields one tax row
            // however many lines share it.
            TaxSummary taxSummary = new TaxSummary(analysis);
            
            bool first = true;
            Instrument.NetValue = 0;
            NominalAnalysisItem nominalAnalysis;
            foreach(InstrumentAnalysisItem i in analysis)
            {
                // The instrument must already carry a first nominal row, which the first line
                // fills while later lines append. Row index therefore matches line index, and the
                // project costing loop relies on this through counter.
                if (first)
                {
                    nominalAnalysis = Instrument.NominalAnalysisItems[0];
                }
                else
                {
                    nominalAnalysis = Instrument.NominalAnalysisItems.AddNew() as NominalAnalysisItem;
                }
                nominalAnalysis.NominalSpecification = i.NominalSpecification;
                // Amounts are stored unsigned; e.g. a line with goods of -40 writes 40.
                nominalAnalysis.Amount = Math.Abs(i.GoodsValue);
                nominalAnalysis.Narrative = string.Format(Resource.GetLocalizedMessageNoEx("LocalizeLanguage5", 3743), i.NominalNarrativePrefix, Trader.Reference);
                first = false;
            }

            // Net value is summed here, before the project costing loop zeroes row amounts, so it
            // still includes the goods of project costing lines; e.g. rows of 100 and 50 give 150.
            foreach (NominalAnalysisItem i in Instrument.NominalAnalysisItems)
            {
                Instrument.NetValue += i.Amount;
            }
            first = true;
            TaxAnalysisItem taxAnalysis;
            // As with the nominal rows, the first tax code fills the existing tax row and the rest
            // are appended, with goods and tax written unsigned.
            foreach (TaxSummaryItem j in taxSummary)
            {
                if (first)
                {
                    taxAnalysis = Instrument.TaxAnalysisItems[0];
                }
                else
                {
                    taxAnalysis = Instrument.TaxAnalysisItems.AddNew() as TaxAnalysisItem;
                }
                taxAnalysis.TaxCode = j.TaxCode;
                taxAnalysis.Goods = Math.Abs(j.GoodsAmount);
                taxAnalysis.TaxAmount = Math.Abs(j.TaxAmount);
                first = false;
            }
            // Reset before summing so that a value already on the instrument is not added to.
            Instrument.TaxValue = 0;
            foreach (TaxAnalysisItem i in Instrument.TaxAnalysisItems)
            {
                Instrument.TaxValue += i.TaxAmount;
            }
            
            var counter = 0;
            // counter follows each line's position so its matching nominal row can be found, and
            // it advances for every line, project costing or not.
            foreach (InstrumentAnalysisItem j in analysis)
            {
                if(j is ProjectCostingInstrumentAnalysisItem)
                {
                    projectCostingCoordinator.UseDetails = true;
                    ProjectCostingInstrumentAnalysisItem i = j as ProjectCostingInstrumentAnalysisItem;
                    //Resolve Project
                    PCProjects projects = Sage.Accounting.ProjectCosting.PCProjectsFactory.Factory.CreateNew();
                    // The project is looked up by the line's project item ID; First is null when
                    // nothing matches, which leads to the throw below.
                    projects.Query.Filters.Add(new Filter("PCProjectItemID", i.ProjectItem.PCProjectItemID));
                    projects.Find();
                    PCProject project = projects.First;
                    
                    //Resolve project cost
                    if (project != null)
                    {
                        PCProjectCostItems costItems = Sage.Accounting.ProjectCosting.PCProjectCostItemsFactory.Factory.CreateNew();
                        costItems.Query.Filters.Add(new Filter("PCProjectItemID", i.ProjectCostItem.PCProjectItemID));
                        costItems.Find();
                        PCProjectCostItem costItem = costItems.First;

                        if (costItem != null)
                        {
                            //now add an analysis affecting two leters
                            PCProjectCostAnalysisItem projectItem = (PCProjectCostAnalysisItem)projectCostingCoordinator.ProjectAnalysisItems.AddNew();
                            projectItem.Project = project;
                            projectItem.ProjectCostItem = costItem;
                            projectItem.NominalSpecification = j.NominalSpecification;
                            projectItem.TaxCode = j.TaxCode;
                            projectItem.Narrative = string.Format(Resource.GetLocalizedMessageNoEx("GLPC00", 357), new object[]
                            {
                                        j.NominalNarrativePrefix,
                                        Trader.Reference,
                                        project.Code,
                                        costItem.Code
                            });
                            projectItem.Quantity = i.ProjectQuantity;
                            projectItem.GoodsValue = i.ProjectValue;
                            projectItem.TaxAmount = i.TaxValue;
                            projectItem.Validate();
                            // The line now posts through the project analysis row, so its matching
                            // nominal row is zeroed; e.g. the third line zeroes row 2.
                            Instrument.NominalAnalysisItems[counter].Amount = 0;
                        }
                        else
                        {
                            throw new ApplicationException(Resource.GetLocalizedMessageNoEx("GLPC00", 355));
                        }
                    }
                    else
                    {
                        throw new ApplicationException(Resource.GetLocalizedMessageNoEx("GLPC00", 120));
                    }
                }
                counter++;
            }
            CurrencyCoordinator currencyCoordinator = Instrument.CurrencyCoordinator;
            // The euro case is checked first and sets the to-rate, other non-base currencies set
            // the from-rate, and the base currency sets neither.
            if (Trader.TradingAccount.Currency.ThisIsEuroCurrency)
            {
                // Defined Currency is Euro
                currencyCoordinator.DefinedCurrencyToRate = ExchangeRateToBase;
            }
            else if (!Trader.TradingAccount.Currency.ThisIsBaseCurrency)
            {
                // Defined Currency is Foreign
                currencyCoordinator.DefinedCurrencyFromRate = ExchangeRateToBase;
            }

            // Rates are recalculated and copied onto the instrument before Validate, so validation
            // sees the final rates.
            Instrument.DocumentToBaseCurrencyRate.Copy(currencyCoordinator.CalculateCurrencyRates());
            Instrument.Validate();
            // Unlike TradeBankInstrument.Post, this update is not wrapped in a
            // PersistentObjectTransaction.
            Instrument.Update();
            return Instrument.ActualPostedAccountEntry;
        }
        public virtual void Dispose(){
        
        }
    }
}

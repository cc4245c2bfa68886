/*
 * Loads the analysis codes mapped to one class of record, together with their value lists, and
 * reads or writes the selections stored for one entity. The first constructor builds one
 * AnalysisCode per mapping and attaches values from a single query. The second constructor then
 * applies an entity's saved rows, either setting a typed Value or marking list values as Include.
 * Save writes that state back, replacing every stored row for the entity and class inside one
 * transaction. Saved rows are matched to codes by SlotIndex, and a non-empty Value takes
 * precedence over list selections when loading and when saving.
 */
using System;
using System.Collections.Generic;
using Sage.Common.Data;
using Sage.ObjectStore;

namespace Draroro.Sage200.Models
{
    public class AnalysisCodes : MetaDataObjectCollection
    {
        public virtual AnalysisCode this[int index]
        {
            get { return (AnalysisCode)base[index]; }
        }

        public virtual AnalysisCode First
        {
            get { return (AnalysisCode)base.First; }
        }

        public AnalysisCodes(AnalysisCodeMappingFriendlyClassNameEnum AnalysisCodeClass)
        {
            // Mappings are filtered on one field, which must equal the description of the given
            // enum member.
            PersistentObjectCollection mappings = (PersistentObjectCollection)Sage.Accounting.Common.Factories.AnalysisCodeMappingCollectionFactory.Factory.CreateNew();
            mappings.Query.Filters.Add(new Filter(ma.egt(22675), Utils.GetDescription(AnalysisCodeClass)));

            List<object> keys = new List<object>();
            Dictionary<long, AnalysisCode> codes = new Dictionary<long, AnalysisCode>();

            foreach (Sage.Accounting.Common.AnalysisCodeMapping mapping in mappings)
            {
                // Mappings without a code key are skipped and get no AnalysisCode.
                if (mapping.AnalysisCodeDbKey.IsNull)
                    continue;

                AnalysisCode code = new AnalysisCode();
                code.AnaysisCodeID = (long)mapping.AnalysisCodeDbKey;
                code.Name = mapping.FriendlyPropertyName;
                code.SlotIndex = mapping.SlotIndex;
                this.Add(code);
                // Code keys must be distinct across the mappings, because Dictionary.Add throws on
                // a repeat. The dictionary routes each value row to its code without searching the
                // list.
                codes.Add(code.AnaysisCodeID, code);
                keys.Add(code.AnaysisCodeID);
            }

            Sage.Accounting.Common.AnalysisCodeValueCollection values = Sage.Accounting.Common.Factories.AnalysisCodeValueCollectionFactory.Factory.CreateNew();
            // One query fetches the values of every mapped code at once, through an In filter over
            // the collected keys.
            values.Query.Filters.Add(InFilter.CreateNew(ma.egt(22701), Sage.Common.Expressions.InOperator.In, keys.ToArray()));
            // Paging is disallowed so that all matching value rows load, not just the first page.
            values.Query.AllowPaging = AllowPagingType.Disallow;
            values.Find();

            if (values == null)
                return;

            foreach (Sage.Accounting.Common.AnalysisCodeValue value in values)
            {
                AnalysisCode code;
                // Value rows whose key matches no loaded code are ignored.
                if (!codes.TryGetValue((long)value.AnalysisCodeDbKey, out code))
                    continue;

                // Values is created only for a code that has at least one value row. Codes without
                // value rows keep Values null, and both the entity constructor and Save check for
                // that null.
                if (code.Values == null)
                    code.Values = new AnalysisCodeValues();
                code.Values.Add(new AnalysisCodeValue(value.Value));
            }
        }

        public AnalysisCodes(AnalysisCodeMappingFriendlyClassNameEnum AnalysisCodeClass, DbKey EntityKey)
            : this(AnalysisCodeClass)
        {
            // A zero key loads no saved selections, and the codes stay as the first constructor
            // built them.
            if (EntityKey == (DbKey)0L)
                return;

            QUAVONEXAnalysisCodeFilters filters = new QUAVONEXAnalysisCodeFilters();
            filters.Query.Filters.Add(new Filter(ma.egt(22640), EntityKey));
            filters.Query.Filters.Add(new Filter(ma.egt(22546), (int)AnalysisCodeClass));
            filters.Find();

            // For each saved row, only the first code with the same SlotIndex is updated; each
            // break ends the search once that code is handled.
            foreach (QUAVONEXAnalysisCodeFilter filter in filters)
            {
                foreach (AnalysisCode code in this)
                {
                    if (code.SlotIndex != filter.SlotIndex)
                        continue;

                    // A non-empty stored Value is applied, and the row's list selections are not
                    // read.
                    if (!string.IsNullOrEmpty(filter.Value))
                    {
                        code.Value = filter.Value;
                        break;
                    }

                    // A matching code without a value list has nothing to mark, so the row is
                    // skipped.
                    if (code.Values == null)
                        break;

                    // Loads the value rows stored under this filter row and sets Include on the
                    // first code value equal to each one, compared with ordinal string equality.
                    // For example, stored B and C over values A, B and C mark B and C and leave A
                    // excluded.
                    QUAVONEXAnalysisCodeInFilters inFilters = new QUAVONEXAnalysisCodeInFilters();
                    inFilters.Query.Filters.Add(new Filter(ma.egt(22556), filter.QUAVONEXAnalysisCodeFilter));
                    inFilters.Find();

                    foreach (QUAVONEXAnalysisCodeInFilter inFilter in inFilters)
                    {
                        foreach (AnalysisCodeValue value in code.Values)
                        {
                            if (value.Value == inFilter.Value)
                            {
                                value.Include = true;
                                break;
                            }
                        }
                    }
                    break;
                }
            }
        }

        public void Save(DbKey EntityKey, string EntityType, AnalysisCodeMappingFriendlyClassNameEnum AnalysisCodeClass)
        {
            // A zero key is refused before any row is touched.
            if (EntityKey == (DbKey)0L)
                throw new ApplicationException(ma.egt(23229));

            // Deletes and inserts share one transaction. If anything throws before Commit, the
            // transaction is disposed without being committed.
            using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
            {
                QUAVONEXAnalysisCodeFilters filters = new QUAVONEXAnalysisCodeFilters();
                filters.Query.Filters.Add(new Filter(ma.egt(23143), EntityKey));
                filters.Query.Filters.Add(new Filter(ma.egt(23155), (int)AnalysisCodeClass));
                filters.Find();

                // Every existing row for this entity and class is removed first, so a save
                // replaces the stored selections rather than merging with them. Each row is read
                // again by its key into a new object before it is deleted.
                foreach (QUAVONEXAnalysisCodeFilter existing in filters)
                {
                    QUAVONEXAnalysisCodeFilter filter = new QUAVONEXAnalysisCodeFilter();
                    filter.Read(existing.QUAVONEXAnalysisCodeFilter);
                    filter.Delete();
                }

                foreach (AnalysisCode code in this)
                {
                    // A typed Value writes one row that carries it, and any list selections on the
                    // same code are not saved, which matches the precedence used when loading.
                    if (!string.IsNullOrEmpty(code.Value))
                    {
                        new QUAVONEXAnalysisCodeFilter
                        {
                            EntityType = EntityType,
                            EntityDbKey = (long)EntityKey,
                            ClassDbKey = (int)AnalysisCodeClass,
                            SlotIndex = code.SlotIndex,
                            Value = code.Value
                        }.Update();
                    }
                    else if (code.Values != null)
                    {
                        // The parent row is created only at the first included value, so a code
                        // with no included values writes nothing. For example, values A, B and C
                        // with B and C included give one parent row for the slot and two child
                        // rows, B and C.
                        QUAVONEXAnalysisCodeFilter filter = null;
                        foreach (AnalysisCodeValue value in code.Values)
                        {
                            if (!value.Include)
                                continue;

                            if (filter == null)
                            {
                                filter = new QUAVONEXAnalysisCodeFilter();
                                filter.EntityType = EntityType;
                                filter.EntityDbKey = (long)EntityKey;
                                filter.ClassDbKey = (int)AnalysisCodeClass;
                                filter.SlotIndex = code.SlotIndex;
                                filter.Update();
                            }

                            // Each child row refers to the parent row object written above.
                            new QUAVONEXAnalysisCodeInFilter { QUAVONEXAnalysisCodeFilter = filter, Value = value.Value }.Update();
                        }
                    }
                }

                transaction.Commit();
            }
        }
    }

    public class AnalysisCode : MetaDataObject
    {
        public long AnaysisCodeID { get; set; }
        public string Name { get; set; }
        public int SlotIndex { get; set; }
        public string Value { get; set; }
        public AnalysisCodeValues Values { get; set; }

        /// <summary>
        /// True when at least one value is included; false when Values is null or empty.
        /// </summary>
        public bool AnyValuesSelected
        {
            get
            {
                bool any = false;
                if (Values != null && Values.Count > 0)
                {
                    foreach (AnalysisCodeValue value in Values)
                    {
                        if (value.Include)
                        {
                            any = true;
                            break;
                        }
                    }
                }
                return any;
            }
        }
    }

    public class AnalysisCodeValues : MetaDataObjectCollection
    {
        public virtual AnalysisCodeValue this[int index]
        {
            get { return (AnalysisCodeValue)base[index]; }
        }

        public virtual AnalysisCodeValue First
        {
            get { return (AnalysisCodeValue)base.First; }
        }
    }

    public class AnalysisCodeValue : MetaDataObject
    {
        /// <summary>
        /// Only Include can change after construction; the entity constructor sets it when a stored
        /// selection matches.
        /// </summary>
        public bool Include { get; set; }
        public string Value { get; private set; }

        public AnalysisCodeValue(string Value)
        {
            this.Value = Value;
        }
    }
}

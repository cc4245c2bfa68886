/*
 * Maps analysis code slot values to entities through stored filter rows. Each row belongs to an
 * entity key, entity type and class, and names a slot index. It either holds one exact value or,
 * when its Value is empty, defers to child rows that list the allowed values.
 * FetchObjectStoreFilters turns an entity's rows into query filters, and FindMatch works the other
 * way, testing an object's AnalysisCode properties against every entity's rows. AnyFilters checks
 * whether rows exist, and CopyToEntity and ClearForEntity copy or remove an entity's rows.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel;
using Sage.ObjectStore;

namespace Draroro.Sage200
{
    [DataContract(IsReference = true, Namespace = "http://schemas.sage.com/sage200/2011/")]
    public class QUAVONEXAnalysisCodeFilters : PersistentQUAVONEXAnalysisCodeFilters
    {
        #region Constructors
        public QUAVONEXAnalysisCodeFilters()
        {
        }
        #endregion

        #region Methods


        /// <summary>
        /// Return a collection of filters for the given entity as Object Store Filters
        /// </summary>
        /// <param name="MatchEntity"></param>
        /// <param name="EntityType"></param>
        /// <param name="ClassName"></param>
        /// <returns></returns>
        public static Filters FetchObjectStoreFilters(object MatchEntity,
            string EntityType, AnalysisCodeMappingFriendlyClassNameEnum ClassName)
        {
            // An entity with no rows, or with only IN rows that have no children, yields an empty
            // Filters.
            Filters FiltersOut = new Filters();
            QUAVONEXAnalysisCodeFilters CodeFilters = new QUAVONEXAnalysisCodeFilters();
            // Here MatchEntity is the entity key value itself, matched against EntityDbKey; in
            // FindMatch it instead supplies the slot properties.
            CodeFilters.Query.Filters.Add(new Filter("EntityDbKey", MatchEntity));
            CodeFilters.Query.Filters.Add(new Filter("EntityType", EntityType));
            CodeFilters.Query.Filters.Add(new Filter("ClassDbKey", (int)ClassName));
            CodeFilters.Find();
            foreach (QUAVONEXAnalysisCodeFilter Code in CodeFilters)
            {
                if (string.IsNullOrEmpty(Code.Value))
                {
                    // This is an IN filter, we need to grab the "IN" values first
                    var FilterIns = new QUAVONEXAnalysisCodeInFilters();
                    FilterIns.Query.Filters.Add(new Filter("QUAVONEXAnalysisCodeFilter", Code.QUAVONEXAnalysisCodeFilter));
                    FilterIns.Find();
                    // An IN row with no child values is skipped, so it adds no constraint at all
                    // rather than matching nothing.
                    if (FilterIns.IsEmpty)
                    {
                        continue;

                    }
                    // The child values are ORed together, so slot 3 with children A and B becomes
                    // AnalysisCode3 = A or AnalysisCode3 = B, added as one nested group.
                    var InFilters = new Filters();
                    InFilters.LogicalOperator = Sage.Common.Data.LogicalOperator.Or;
                    foreach (QUAVONEXAnalysisCodeInFilter FilterIn in FilterIns)
                    {
                        InFilters.Add(new Filter(string.Format("AnalysisCode{0}", Code.SlotIndex), FilterIn.Value));
                    }
                    FiltersOut.Add(InFilters);
                    continue;
                }

                // A row with a Value becomes a plain equality filter on AnalysisCode followed by
                // the slot index; for example, slot 2 with value North gives AnalysisCode2 =
                // North.
                FiltersOut.Add(new Filter(string.Format("AnalysisCode{0}", Code.SlotIndex), Code.Value));
            }


            return FiltersOut;
        }


        /// <summary>
        /// Find the first matching DbKey from the list of filters for the given entity
        /// </summary>
        /// <param name="MatchEntity"></param>
        /// <param name="EntityType"></param>
        /// <param name="ClassName"></param>
        /// <returns></returns>
        public static Sage.Common.Data.DbKey FindMatch(object MatchEntity,
            string EntityType, AnalysisCodeMappingFriendlyClassNameEnum ClassName)
        {
            // Passing null removes the restriction to one filter row, so every filter for the type
            // and class is considered.
            return FindMatch(MatchEntity, EntityType, ClassName, null);

        }


        /// <summary>
        /// Find a matching Entity from the set of filters
        /// </summary>
        /// <param name="MatchEntity">Object containing slot properties to check against, i.e. Contact</param>
        /// <param name="EntityType"></param>
        /// <param name="ClassName"></param>
        /// <param name="SpecificEntityFilterDbKey">Optional DbKey on QUAVONEXAnalysisCodeFilter, will only use filters with this key</param>
        /// <returns></returns>
        public static Sage.Common.Data.DbKey FindMatch(object MatchEntity,
            string EntityType, AnalysisCodeMappingFriendlyClassNameEnum ClassName, Sage.Common.Data.DbKey SpecificEntityFilterDbKey)
        {
            // Stays null when no entity has all of its rows matched, and that null is what the
            // caller receives.
            Sage.Common.Data.DbKey OutDbKey = null;

            QUAVONEXAnalysisCodeFilters Filters = new QUAVONEXAnalysisCodeFilters();
            Filters.Query.Filters.Add(new Filter("EntityType", EntityType));
            Filters.Query.Filters.Add(new Filter("ClassDbKey", (int)ClassName));
            // When a key is given, only that single filter row is loaded, so the test covers one
            // condition for one entity.
            if(SpecificEntityFilterDbKey != null)
            {
                Filters.Query.Filters.Add(new Filter("QUAVONEXAnalysisCodeFilter", SpecificEntityFilterDbKey));

            }
            Filters.Find();
            // Rows are grouped by the entity they belong to; an entity matches only when every one
            // of its rows is satisfied.
            var FilterGrouping = new Dictionary<long, List<QUAVONEXAnalysisCodeFilter>>();
            foreach (QUAVONEXAnalysisCodeFilter Filter in Filters)
            {
                if (!FilterGrouping.ContainsKey(Filter.EntityDbKey))
                {
                    FilterGrouping.Add(Filter.EntityDbKey, new List<QUAVONEXAnalysisCodeFilter>());
                }
                FilterGrouping[Filter.EntityDbKey].Add(Filter);
            }


            foreach (var Group in FilterGrouping)
            {
                bool MatchConditions = true;
                foreach (var FilterCode in Group.Value)
                {
                    bool ConditionMet = false;


                    // The slot is read from MatchEntity by property name through GetPropertyValue;
                    // for example, SlotIndex 4 reads AnalysisCode4. A null value fails the
                    // condition.
                    object Value = MatchEntity.GetPropertyValue(string.Format("AnalysisCode{0}", FilterCode.SlotIndex));

                    if (Value != null)
                    {
                        // An IN row's children are loaded for each check. Unlike in
                        // FetchObjectStoreFilters, an IN row with no children can never be met
                        // here, so its entity cannot match.
                        if (string.IsNullOrEmpty(FilterCode.Value))
                        {
                            QUAVONEXAnalysisCodeInFilters FilterIns = new QUAVONEXAnalysisCodeInFilters();
                            FilterIns.Query.Filters.Add(new Filter("QUAVONEXAnalysisCodeFilter", FilterCode));
                            FilterIns.Find();
                            foreach (QUAVONEXAnalysisCodeInFilter FilterIn in FilterIns)
                            {
                                // The comparison is exact, case-sensitive string equality on the
                                // ToString output.
                                if (Value.ToString() == FilterIn.Value)
                                {
                                    ConditionMet = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            if (Value.ToString() == FilterCode.Value)
                            {
                                ConditionMet = true;
                            }
                        }

                    }
                    // Every row is still evaluated after a failure; the flag just stays false. For
                    // example, slot 2 with value North is met but slot 5 IN {X, Y} with
                    // AnalysisCode5 = Z is not, so the group fails.
                    MatchConditions = MatchConditions && ConditionMet;
                    

                }
                // The first fully matching group in dictionary enumeration order wins, and any
                // later matching entities are ignored.
                if (MatchConditions)
                {
                    OutDbKey = (Sage.Common.Data.DbKey)Group.Key;
                    break;
                }

            }


            return OutDbKey;
        }

        /// <summary>
        /// Returns true if there are any filters for the given entity and the matching entity type
        /// </summary>
        /// <param name="MatchEntity"></param>
        /// <param name="EntityType"></param>
        /// <returns></returns>
        public static bool AnyFilters(PersistentObject MatchEntity, string EntityType)
        {
            return AnyFilters(MatchEntity, EntityType, AnalysisCodeMappingFriendlyClassNameEnum.All);
        }

        /// <summary>
        /// Returns true if there are any filters for the given entity and the matching entity type, and the AnalysisCodeMappingFriendlyClassNameEnum
        /// </summary>
        /// <param name="MatchEntity"></param>
        /// <param name="EntityType"></param>
        /// <param name="ClassName"></param>
        /// <returns></returns>
        public static bool AnyFilters(PersistentObject MatchEntity, string EntityType, AnalysisCodeMappingFriendlyClassNameEnum ClassName)
        {
            QUAVONEXAnalysisCodeFilters Filters = new QUAVONEXAnalysisCodeFilters();
            Filters.Query.Filters.Add(new Filter("EntityDbKey", MatchEntity));
            Filters.Query.Filters.Add(new Filter("EntityType", EntityType));
            // ClassName All drops the class condition, which is how the two-argument overload
            // checks every class.
            if (ClassName != AnalysisCodeMappingFriendlyClassNameEnum.All)
            {
                Filters.Query.Filters.Add(new Filter("ClassDbKey", (int)ClassName));

            }
            Filters.Find();
            return !Filters.IsEmpty;
        }



        /// <summary>
        /// Copies every row currently held in this collection, so the caller must have filled it
        /// first. Each copy is re-keyed to TargetEntity's primary key, and its IN values are copied
        /// under the new parent.
        /// </summary>
        public void CopyToEntity(PersistentObject TargetEntity)
        {
            using (PersistentObjectTransaction Transaction = new PersistentObjectTransaction())
            {
                foreach (QUAVONEXAnalysisCodeFilter Item in this)
                {
                    QUAVONEXAnalysisCodeFilter NewItem = new QUAVONEXAnalysisCodeFilter()
                    {
                        EntityDbKey = TargetEntity.PrimaryKey.GetLong(),
                        EntityType = Item.EntityType,
                        ClassDbKey = Item.ClassDbKey,
                        SlotIndex = Item.SlotIndex,
                        Value = Item.Value
                    };
                    // NewItem is saved before its IN values are created, and each child row points
                    // at it.
                    NewItem.Update();
                    foreach (PersistentQUAVONEXAnalysisCodeInFilter InItem in Item.QUAVONEXAnalysisCodeInFilters)
                    {
                        new QUAVONEXAnalysisCodeInFilter()
                        {
                            QUAVONEXAnalysisCodeFilter = NewItem,
                            Value = InItem.Value
                        }.Update();
                    }
                }
                // Commit is reached only after all rows and their children have been written
                // within this one transaction.
                Transaction.Commit();
            }
        }

        /// <summary>
        /// Deletes every filter row keyed to Entity. The rows are found outside the transaction,
        /// then each one is re-read by its key into a fresh object and deleted inside it.
        /// </summary>
        public static void ClearForEntity(PersistentObject Entity)
        {
            QUAVONEXAnalysisCodeFilters Filters = new QUAVONEXAnalysisCodeFilters();
            Filters.Query.Filters.Add(new Filter("EntityDbKey", Entity));
            Filters.Find();
            using (PersistentObjectTransaction Transaction = new PersistentObjectTransaction())
            {
                foreach (QUAVONEXAnalysisCodeFilter Item in Filters)
                {
                    QUAVONEXAnalysisCodeFilter NewItem = new QUAVONEXAnalysisCodeFilter();
                    NewItem.Read(Item.QUAVONEXAnalysisCodeFilter);
                    NewItem.Delete();
                }
                Transaction.Commit();
            }
        }
        #endregion

        #region Properties
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new virtual QUAVONEXAnalysisCodeFilter First
        {
            get
            {
                return (QUAVONEXAnalysisCodeFilter)base.First;
            }
        }
        /// <summary>
        /// Creates a blank filter row as the query owner on first access and reuses it afterwards.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override PersistentObject Owner
        {
            get
            {
                if (Query.Owner == null)
                {
                    Query.Owner = new QUAVONEXAnalysisCodeFilter();
                }
                return Query.Owner;
            }
        }
        /// <summary>
        /// A typed indexer that casts the base collection's entries; the setter passes the value
        /// straight through.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new virtual QUAVONEXAnalysisCodeFilter this[int index]
        {
            get
            {
                return (QUAVONEXAnalysisCodeFilter)base[index];
            }
            set
            {
                base[index] = value;
            }
        }
        #endregion
    }
}

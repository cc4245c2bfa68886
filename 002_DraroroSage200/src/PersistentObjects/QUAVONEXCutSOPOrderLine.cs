/*
 * Maps rows of the QUAVONEXCutSOPOrderLine table to objects through the Sage ObjectStore
 * attributes, and gives typed access to sets of them. Each property in
 * PersistentQUAVONEXCutSOPOrderLine reads and writes its value through a matching protected Field.
 * PersistentQUAVONEXCutSOPOrderLines wraps the base collection so that callers get typed lines
 * instead of plain PersistentObject values.
 */
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using System.ComponentModel;
using System.Data;
using System.Runtime.Serialization;

namespace Draroro.Sage200 {
    /// <summary>
    /// With IsReference=true, data contract serialization keeps object identity, so a line reached
    /// twice in a graph is written once and then referenced.
    /// </summary>
    [PersistentObject(TableName="QUAVONEXCutSOPOrderLine",Name="QUAVONEXCutSOPOrderLine")]
    [DataContract(IsReference=true,Namespace="http://schemas.sage.com/sage200/2011/")]
    public class PersistentQUAVONEXCutSOPOrderLine : PersistentObject {
        /// <summary>
        /// Each FIELD_ constant gives the string name of the property beside its Field, so callers
        /// can name a field without a literal.
        /// </summary>
        public const string FIELD_TLTDCUTSOPORDERLINE = "QUAVONEXCutSOPOrderLine";
        protected Field _QUAVONEXCutSOPOrderLine;
        public const string FIELD_SOPORDERRETURN = "SOPOrderReturn";
        protected Field _SOPOrderReturn;
        public const string FIELD_PRINTSEQUENCENO = "PrintSequenceNo";
        protected Field _PrintSequenceNo;
        public const string FIELD_ITEMCODE = "ItemCode";
        protected Field _ItemCode;
        public const string FIELD_UNITSELLINGPRICE = "UnitSellingPrice";
        protected Field _UnitSellingPrice;
        public const string FIELD_QUANTITY = "Quantity";
        protected Field _Quantity;
        public const string FIELD_REASON = "Reason";
        protected Field _Reason;

        /// <summary>
        /// The collection's Owner getter calls this parameterless constructor to build a blank
        /// line.
        /// </summary>
        public PersistentQUAVONEXCutSOPOrderLine() {
        }

        /// <summary>
        /// Passes the connection and metadata type through to the base PersistentObject unchanged.
        /// </summary>
        public PersistentQUAVONEXCutSOPOrderLine(ConnectionData connectionData, System.Type metaDataType) : 
                base(connectionData, metaDataType) {
        }


        /// <summary>
        /// The primary key comes from column QUAVONEXCutSOPOrderLineID, while the property drops
        /// the ID suffix. It has no setter and is marked DontAllowOverwrite, so callers can only
        /// read it.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(ColumnName="QUAVONEXCutSOPOrderLineID", IsReadOnly=true, AllowOverwrite=AllowOverwriteType.DontAllowOverwrite, IsPrimaryKey=true, IsIndexed=true, IsUnique=true, DbType=DbType.Int64, Precision=11)]
        public virtual Sage.Common.Data.DbKey QUAVONEXCutSOPOrderLine {
            get {
                return _QUAVONEXCutSOPOrderLine.GetDbKey();
            }
        }

        /// <summary>
        /// The parent return is held as a raw Int64 from column SOPOrderReturnID rather than as a
        /// DbKey like the primary key.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(ColumnName="SOPOrderReturnID", DbType=DbType.Int64, Precision=11)]
        public virtual long SOPOrderReturn {
            get {
                return _SOPOrderReturn.GetInt64();
            }
            set {
                _SOPOrderReturn.Value = value;
            }
        }

        /// <summary>
        /// The metadata gives a minimum and default of 0, so a new line starts at sequence 0.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=DbType.Int16, Precision=15, Scale=5, FormatScale=5, Minimum=0, DefaultValue=0, FormatMask="9999999999.99999")]
        public virtual short PrintSequenceNo {
            get {
                return _PrintSequenceNo.GetInt16();
            }
            set {
                _PrintSequenceNo.Value = value;
            }
        }

        /// <summary>
        /// Precision=30 limits the item code to 30 characters in the metadata.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=DbType.String, Precision=30)]
        public virtual string ItemCode {
            get {
                return _ItemCode.GetString();
            }
            set {
                _ItemCode.Value = value;
            }
        }

        /// <summary>
        /// It defaults to 0 and formats to five decimals, so 12.5 is shown as 12.50000.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=DbType.Decimal, Precision=18, Scale=5, FormatScale=5, DefaultValue=0)]
        public virtual decimal UnitSellingPrice {
            get {
                return _UnitSellingPrice.GetDecimal();
            }
            set {
                _UnitSellingPrice.Value = value;
            }
        }

        /// <summary>
        /// Unlike UnitSellingPrice, Quantity declares no DefaultValue.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=DbType.Decimal, Precision=18, Scale=5, FormatScale=5)]
        public virtual decimal Quantity {
            get {
                return _Quantity.GetDecimal();
            }
            set {
                _Quantity.Value = value;
            }
        }

        /// <summary>
        /// Reason declares no Precision, unlike ItemCode's 30.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MetaDataField(DbType=DbType.String)]
        public virtual string Reason {
            get {
                return _Reason.GetString();
            }
            set {
                _Reason.Value = value;
            }
        }
    }

    [DataContract(IsReference=true,Namespace="http://schemas.sage.com/sage200/2011/")]
    public class PersistentQUAVONEXCutSOPOrderLines : PersistentObjectCollection {
        public PersistentQUAVONEXCutSOPOrderLines() 
            : base() {
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual new PersistentQUAVONEXCutSOPOrderLine this[int index] {
            get {
                return ((PersistentQUAVONEXCutSOPOrderLine)(base[index]));
            }
            set {
                base[index] = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override PersistentObject Owner {
            get {
                if ((Query.Owner == null)) {
                    Query.Owner = new PersistentQUAVONEXCutSOPOrderLine();
                }
                return Query.Owner;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new virtual PersistentQUAVONEXCutSOPOrderLine First {
            get {
                return ((PersistentQUAVONEXCutSOPOrderLine)(base.First));
            }
        }
    }
}

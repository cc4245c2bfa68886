// Stands in for Sage 200's Sage.ObjectStore.Builder: the metadata attributes that map a persistent class onto its tables.
using System;
using System.Data;

namespace Sage.ObjectStore.Builder
{
    /// <summary>Maps a class onto its main table.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class PersistentObjectAttribute : Attribute
    {
        public string TableName { get; set; }
        public string Name { get; set; }
    }

    /// <summary>Maps a property onto a column (of the main table, or of the joined table or alias named by TableName).</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class MetaDataFieldAttribute : Attribute
    {
        public string TableName { get; set; }
        public string ColumnName { get; set; }
        /// <summary>Name of the Field member behind the property; "_" + property name when not given.</summary>
        public string FieldPropertyName { get; set; }
        public DbType DbType { get; set; } = DbType.String;
        public int Precision { get; set; }
        public int Scale { get; set; }
        public int FormatScale { get; set; }
        public string FormatMask { get; set; }
        public object DefaultValue { get; set; }
        public object Minimum { get; set; }
        public object Maximum { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsIndexed { get; set; }
        public bool IsUnique { get; set; }
        public bool IsNullable { get; set; }
        /// <summary>Held in memory only (foreign objects and child collections), never stored.</summary>
        public bool IsTransient { get; set; }
        /// <summary>For a foreign object: the key property it stands on (and the other way round).</summary>
        public string LinkedFieldName { get; set; }
        public AllowOverwriteType AllowOverwrite { get; set; }
    }

    /// <summary>This object is a child of ParentObject: ChildKey (a column of this table) holds the parent's ParentKey.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class ParentRelationshipAttribute : Attribute
    {
        public string ParentObject { get; set; }
        public string ParentTable { get; set; }
        public string ParentKey { get; set; }
        public string ChildKey { get; set; }
        public InsertOperation InsertOperation { get; set; }
        public DeleteOperation DeleteOperation { get; set; }
    }

    /// <summary>ChildObject (a table) holds this object's ParentKey in its ChildKey column; DeleteOperation says what deleting this does to them.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class ChildRelationshipAttribute : Attribute
    {
        public string ChildObject { get; set; }
        public string ParentKey { get; set; }
        public string ChildKey { get; set; }
        public InsertOperation InsertOperation { get; set; }
        public DeleteOperation DeleteOperation { get; set; }
    }

    public enum AllowOverwriteType { DontAllowOverwrite, Always, AdminOnly, Developer, RequiredAssign, Equals }

    public enum InsertOperation { None, CascadeAll, CascadeInsert, CreatesChild, OnSave, ChildPersistentObjectProvider }

    public enum DeleteOperation { None, CascadeAll, CascadeDelete, DeleteIfNoReferencesExist, ChildPersistentObjectProvider }
}

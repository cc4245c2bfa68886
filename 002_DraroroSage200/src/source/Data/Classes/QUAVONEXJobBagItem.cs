using System;
using System.IO;
using Sage.ObjectStore;

namespace Draroro.Sage200
{
    /// <summary>
    /// One automation function of a job bag: a ConsoleFunction class in an assembly, with its parameters
    /// </summary>
    public class QUAVONEXJobBagItem : PersistentQUAVONEXJobBagItem
    {
        #region Constructors
        public QUAVONEXJobBagItem() : base() { }

        public QUAVONEXJobBagItem(ConnectionData connectionData, Type metaDataType) : base(connectionData, metaDataType) { }
        #endregion

        #region Properties
        /// <summary>
        /// The function's class name without its namespace
        /// </summary>
        public string FunctionName
        {
            get { return ClassName.Substring(ClassName.LastIndexOf('.') + 1); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Assemblies in the automation bin folder are kept by file name, others by full path
        /// </summary>
        public void SetAssemblyFile(string AssemblyPath, string BinFolder)
        {
            string FullPath = Path.GetFullPath(AssemblyPath);
            if (!string.IsNullOrEmpty(BinFolder) && string.Equals(Path.GetDirectoryName(FullPath), Path.GetFullPath(BinFolder).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                AssemblyFile = Path.GetFileName(FullPath);
            else
                AssemblyFile = FullPath;
        }

        public string ResolveAssemblyPath(string BinFolder)
        {
            return Path.IsPathRooted(AssemblyFile) ? AssemblyFile : Path.Combine(BinFolder, AssemblyFile);
        }
        #endregion
    }
}

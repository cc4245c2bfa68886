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

        /// <summary>
        /// The item's assembly; a name kept as &lt;dll&gt;.tltdfunction (as JobBagTestFunction create stores it) is its dll
        /// </summary>
        public string ResolveAssemblyPath(string BinFolder)
        {
            string File = AssemblyFile;
            if (File.EndsWith(".tltdfunction", StringComparison.OrdinalIgnoreCase))
            {
                File = File.Substring(0, File.Length - ".tltdfunction".Length);
                if (!File.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) && !File.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                    File += ".dll";
            }
            return Path.IsPathRooted(File) ? File : Path.Combine(BinFolder, File);
        }
        #endregion
    }
}

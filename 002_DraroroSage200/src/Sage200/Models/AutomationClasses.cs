/*
 * Builds a list of automation classes from the functions a console-function scan finds, creating
 * one AutomationClass per function. The path constructor runs the scan itself and uses the scanned
 * file's folder, so relative assembly files in the results resolve next to that file. Each class
 * exposes a Key built from its resolved path and full type name that ignores letter case.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Sage.ObjectStore;

namespace Draroro.Sage200.Models
{
    public class AutomationClasses : MetaDataObjectCollection
    {
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual AutomationClass this[int index]
        {
            get { return (AutomationClass)base[index]; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual AutomationClass First
        {
            get { return (AutomationClass)base.First; }
        }

        public AutomationClasses()
        {
        }

        /// <summary>
        /// GetFullPath first makes a relative path absolute against the current directory, so the
        /// folder is absolute as well.
        /// </summary>
        public AutomationClasses(string AssemblyFile)
            : this(ConsoleFunctionScanner.ScanFile(AssemblyFile), Path.GetDirectoryName(Path.GetFullPath(AssemblyFile)))
        {
        }

        public AutomationClasses(ConsoleFunctionScan Scan, string Folder)
        {
            foreach (ConsoleFunctionInfo function in Scan.Functions)
                this.Add(new AutomationClass(function, Folder));
        }

        public AutomationClasses(IEnumerable<ConsoleFunctionInfo> Functions, string Folder)
        {
            foreach (ConsoleFunctionInfo function in Functions)
                this.Add(new AutomationClass(function, Folder));
        }
    }

    public class AutomationClass : MetaDataObject
    {
        public string AssemblyPath { get; set; }
        public string AssemblyName { get; set; }
        public string FullName { get; set; }
        public string Name { get; set; }

        public AutomationClass(ConsoleFunctionInfo Function, string Folder)
        {
            // A rooted assembly file is kept as it is. A relative one is joined to the folder: for
            // example, sub\A.dll with folder C:\Apps becomes C:\Apps\sub\A.dll.
            AssemblyPath = Path.IsPathRooted(Function.AssemblyFile) ? Function.AssemblyFile : Path.Combine(Folder, Function.AssemblyFile);
            AssemblyName = Path.GetFileName(AssemblyPath);
            FullName = Function.TypeFullName;
            Name = Function.TypeName;
        }

        public string Key
        {
            // Upper-casing with the invariant culture makes keys for the same path and type equal
            // regardless of letter case.
            get { return (AssemblyPath + ma.egt(22559) + FullName).ToUpperInvariant(); }
        }
    }
}

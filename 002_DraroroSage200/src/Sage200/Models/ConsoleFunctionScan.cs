/*
 * Carries the result of scanning an assembly for console functions: the types found, each with its
 * assembly file and its full and short type names, plus diagnostic messages. Both classes are
 * marked Serializable and use public fields, so they can be passed by value through .NET
 * serialization.
 */
using System;
using System.Collections.Generic;

namespace Draroro.Sage200.Models
{
    [Serializable]
    public sealed class ConsoleFunctionInfo
    {
        public string AssemblyFile;
        public string TypeFullName;
        public string TypeName;

        public override string ToString()
        {
            // Joins the assembly file and the full type name around a separator text.
            return AssemblyFile + ma.egt(23536) + TypeFullName;
        }
    }

    [Serializable]
    public sealed class ConsoleFunctionScan
    {
        public List<ConsoleFunctionInfo> Functions = new List<ConsoleFunctionInfo>();
        public List<string> Diagnostics = new List<string>();
    }
}

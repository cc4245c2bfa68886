/*
 * Turns diagnostic strings into rows with an assembly part and a problem part, creating one
 * AssemblyProblem per string in input order. Each string is split at the first occurrence of a
 * separator text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Sage.ObjectStore;

namespace Draroro.Sage200.Models
{
    public class AssemblyProblems : MetaDataObjectCollection
    {
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual AssemblyProblem this[int index]
        {
            get { return (AssemblyProblem)base[index]; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual AssemblyProblem First
        {
            get { return (AssemblyProblem)base.First; }
        }

        public AssemblyProblems()
        {
        }

        public AssemblyProblems(IEnumerable<string> Diagnostics)
        {
            foreach (string diagnostic in Diagnostics)
                this.Add(new AssemblyProblem(diagnostic));
        }
    }

    public class AssemblyProblem : MetaDataObject
    {
        public string Assembly { get; set; }
        public string Problem { get; set; }

        public AssemblyProblem(string Diagnostic)
        {
            // The result is -1 for a null diagnostic and for a missing separator. The ordinal
            // search makes the match exact and independent of culture.
            int separator = Diagnostic == null ? -1 : Diagnostic.IndexOf(ma.egt(23523), StringComparison.Ordinal);
            // Only a separator after position 0 causes a split. For example, if the match is at
            // index 5, Assembly is characters 0 to 4 and Problem starts at index 7, two characters
            // past the start of the match.
            if (separator > 0)
            {
                Assembly = Diagnostic.Substring(0, separator);
                Problem = Diagnostic.Substring(separator + 2);
                return;
            }

            // Without a split, which includes a diagnostic that starts with the separator,
            // Assembly is empty and the whole text becomes Problem. A null diagnostic gives an
            // empty Problem.
            Assembly = string.Empty;
            Problem = Diagnostic ?? string.Empty;
        }
    }
}

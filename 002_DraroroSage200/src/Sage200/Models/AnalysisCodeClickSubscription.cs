/*
 * Pairs an analysis-mapping key with a delegate, an optional filter that decides which objects it
 * applies to, and an optional back colour per object. The two shorter constructors chain into the
 * full one, so every instance is set up there.
 */
using System;
using System.Drawing;
using Sage.Common.Data;

namespace Draroro.Sage200.Models
{
    public class AnalysisCodeClickSubscription
    {
        public DbKey AnalysisMappingDbKey { get; private set; }
        public Delegate Method { get; private set; }
        public Func<object, bool> AppliesTo { get; private set; }
        public Func<object, Color?> BackColorFor { get; private set; }

        /// <summary>
        /// The cast on null picks the function overload, because a bare null would be ambiguous
        /// between Color? and the function type. Both optional parts stay null.
        /// </summary>
        public AnalysisCodeClickSubscription(DbKey AnalysisMappingDbKey, Delegate Method)
            : this(AnalysisMappingDbKey, Method, null, (Func<object, Color?>)null)
        {
        }

        /// <summary>
        /// A given colour is wrapped in a function that returns it for any object. With no colour,
        /// the function itself is null, rather than a function that returns null.
        /// </summary>
        public AnalysisCodeClickSubscription(DbKey AnalysisMappingDbKey, Delegate Method, Func<object, bool> AppliesTo, Color? BackColor)
            : this(AnalysisMappingDbKey, Method, AppliesTo, BackColor.HasValue ? new Func<object, Color?>(x => BackColor) : null)
        {
        }

        public AnalysisCodeClickSubscription(DbKey AnalysisMappingDbKey, Delegate Method, Func<object, bool> AppliesTo, Func<object, Color?> BackColorFor)
        {
            this.AnalysisMappingDbKey = AnalysisMappingDbKey;
            this.Method = Method;
            this.AppliesTo = AppliesTo;
            this.BackColorFor = BackColorFor;
        }
    }
}

/*
 * Implements IProgress<ProgressInfo> by ignoring every report; callers share the static Instance.
 */
using System;

namespace Draroro.Sage200.API.Coordinators
{
    public class NullProgress : IProgress<ProgressInfo>
    {
        public static readonly NullProgress Instance = new NullProgress();

        public void Report(ProgressInfo value) { }
    }
}

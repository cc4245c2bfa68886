// Stands in for Sage 200's Sage.Common: the system clock.
using System;

namespace Sage.Common
{
    public static class Clock
    {
        public static DateTime Now => DateTime.Now;
        public static DateTime Today => DateTime.Today;
    }
}

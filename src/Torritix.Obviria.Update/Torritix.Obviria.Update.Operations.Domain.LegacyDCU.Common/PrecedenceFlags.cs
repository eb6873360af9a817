/*
 * Precedence list bit flags that can combine, e.g. Blocklist | Hiddenlist = 10.
 */
using System;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common
{
    [Flags]
    public enum PrecedenceFlags
    {
        Ignore = 1,
        Blocklist = 2,
        Greenlist = 4,
        Hiddenlist = 8
    }
}

/*
 * Plain holder of two GUID lists, Requires and RequiredBy; neither list is created here, so both
 * start null.
 */
using System;
using System.Collections.Generic;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class DependencyTreeNode
    {
        public List<Guid> Requires
        {
            get; set;
        }

        public List<Guid> RequiredBy
        {
            get; set;
        }
    }
}

/*
 * Lists every node below a dependency tree node in depth-first pre-order: each child comes before
 * its own descendants, and the starting node is left out. A null node, or a null or empty child
 * list, yields nothing, and nodes are produced lazily as the caller iterates.
 */
using System.Collections.Generic;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer.UpdateObjects
{
    public static class DependencyUtils
    {
        public static IEnumerable<DependencyTreeNode> GetFlattenedTreeNodes(this DependencyTreeNode node)
        {
            if (node != null &&
                node.ChildDependencyComponents != null && node.ChildDependencyComponents.Count > 0)
            {
                foreach (var child in node.ChildDependencyComponents)
                {
                    yield return child;
                    foreach (var flattenedChild in child.GetFlattenedTreeNodes())
                    {
                        yield return flattenedChild;
                    }
                }
            }
        }
    }
}

using System;
using Gecko;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Searches in the page's element tree.
    /// </summary>
    public static class GeckoElementExtensions
    {
        /// <summary>
        /// The first node below node, depth first in document order, of type T that matches.
        /// </summary>
        public static T FindFirstChildInTree<T>(this GeckoNode node, Func<T, bool> predicate) where T : GeckoNode
        {
            foreach (GeckoNode child in node.ChildNodes)
            {
                T match = child as T;
                if (match != null && predicate(match))
                {
                    return match;
                }
                T below = FindFirstChildInTree(child, predicate);
                if (below != null)
                {
                    return below;
                }
            }
            return null;
        }
    }
}

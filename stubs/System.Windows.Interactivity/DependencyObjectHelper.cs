// Replacement for the one helper of the Blend SDK's System.Windows.Interactivity (not served by any
// registry) that ZentaNor.Login.Presentation's LoginWebControl uses; compiled into ZentaNor.Login.Presentation.
using System.Collections.Generic;
using System.Windows.Media;

namespace System.Windows.Interactivity
{
    /// <summary>The one helper of the Blend SDK's System.Windows.Interactivity that ZentaNor.Login.Presentation uses.</summary>
    public static class DependencyObjectHelper
    {
        /// <summary>The object itself, then its parents up to the root of the visual tree.</summary>
        public static IEnumerable<DependencyObject> GetSelfAndAncestors(this DependencyObject dependencyObject)
        {
            for (var current = dependencyObject; current != null; current = VisualTreeHelper.GetParent(current))
            {
                yield return current;
            }
        }
    }
}

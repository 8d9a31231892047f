/*
 * Walks up the visual tree from an element, returning the element itself or its nearest ancestor
 * of type T, else null.
 */
using System.Windows;
using System.Windows.Media;

namespace ZentaNor.Login.Presentation.Tools
{
    public static class DependencyObjectExtensions
    {
        public static T GetVisualParent<T>(this DependencyObject child) where T : Visual
        {
            while (child != null && !(child is T))
            {
                child = VisualTreeHelper.GetParent(child);
            }

            return child as T;
        }
    }
}

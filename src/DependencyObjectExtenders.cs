/*
 * Searches a WPF visual tree depth-first for the first descendant of the requested type, and
 * returns null when the tree holds none.
 */
using System.Windows;
using System.Windows.Media;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility
{
    public static class DependencyObjectExtenders
    {
        public static childItem FindVisualChild<childItem>(this DependencyObject obj) where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if ((child != null) && (child is childItem)) { return (childItem)child; }
                // A match anywhere inside this child's subtree is returned before any later
                // sibling is checked.
                childItem childOfChild = FindVisualChild<childItem>(child);
                if (childOfChild != null) { return childOfChild; }
            }
            return null;
        }
    }
}

using System.Windows;
using System.Windows.Media;

namespace ACR.JR2K
{
    public static class VisualTreeFunctions
    {
        /// <summary>
        /// Returns the nearest ancestor of type T in the visual tree, not counting child itself.
        /// Returns null when the root is reached with no match.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject child)   where T : DependencyObject
        {
            // get parent item
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            // we've reached the end of the tree
            if (parentObject == null) return null;

            // check if the parent matches the type we're looking for
            T parent = parentObject as T;
            if (parent != null)
            {
                return parent;
            }
            else
            {
                // use recursion to proceed with next level
                return FindVisualParent<T>(parentObject);
            }
        }

        /// <summary>
        /// Depth-first search in which each child is tested before its descendants. An earlier
        /// sibling's whole subtree is searched before the next sibling. Returns null when nothing
        /// matches.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            DependencyObject child = null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);
                if (child is T)
                {
                    break;
                }
                // A miss sets child to null, so the loop ends with null when nothing matched.
                child = FindVisualChild<T>(child);
                if (child != null)
                {
                    break;
                }
            }
            if (child != null)
                return (T)child;
            else
                return null;

        }
        /// <summary>
        /// digs through the elements to find a visible child UI element of type T
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static  T FindVisibleUIElementChild<T>(DependencyObject obj) where T : UIElement
        {

            DependencyObject child = null;
            UIElement  uiChild =null;
            // Children that are not UIElement are not descended into, and the children of a T
            // match are never searched.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);
                if (child is UIElement)
                { 
                    uiChild = (UIElement)child;
                    if (uiChild is T)
                    {
                        // skip hidden matches, which must not be left as the result
                        if (uiChild.IsVisible == false)
                        {
                            child = null;
                            continue;
                        }
                        break;
                    }
                    child = FindVisibleUIElementChild<T>(child);
                    if (child != null)
                    {
                        break;
                    }
                }
                else
                    child = null;
            }
            if (child != null)
                return (T)child;
            else
                return default(T);

        }
   }
}

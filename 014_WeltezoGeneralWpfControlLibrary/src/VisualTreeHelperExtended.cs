using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Weltezo.General.WpfControlLibrary;

/// <summary>
/// Tree search helpers for finding ancestors and descendants.
/// </summary>
public static class VisualTreeHelperExtended
{
    /// <summary>
    /// Finds a parent of the specified type based upon scanning the visual tree.
    /// </summary>
    /// <typeparam name="T">The 'type' of parent that should be looked for.</typeparam>
    /// <param name="element">The valid target (usually a control) to start scanning from</param>
    /// <returns>The found 'type', if any, else default(T).</returns>
    public static T FindVisualParent<T>(this DependencyObject element) where T : DependencyObject
    {
        DependencyObject current = element;
        while (current != null)
        {
            if (current is T)
                return (T)current;

            // Content elements such as text elements are not Visuals, so the walk moves up through
            // the logical tree instead.
            if (current is System.Windows.Media.Visual || current is System.Windows.Media.Media3D.Visual3D)
                current = VisualTreeHelper.GetParent(current);
            else
                current = LogicalTreeHelper.GetParent(current);
        }
        return default(T);
    }

    public static DependencyObject FindVisualParent(DependencyObject element, Func<DependencyObject, bool> test)
    {
        DependencyObject current = element;
        while (current != null)
        {
            if (test(current))
                return current;

            if (current is System.Windows.Media.Visual || current is System.Windows.Media.Media3D.Visual3D)
                current = VisualTreeHelper.GetParent(current);
            else
                current = LogicalTreeHelper.GetParent(current);
        }

        return null;
    }

    /// <summary>
    /// Returns a descendant of the supplied UIElement with the specified type. T should derive from UIElement.
    /// </summary>
    /// <typeparam name="T">Type of element to be searched for.</typeparam>
    /// <param name="referenceVisual">Visual element to start searching down the tree from.</param>
    /// <returns>Element that matches the search criteria. If unsuccessful will return null.</returns>
    public static T GetVisualChild<T>(this System.Windows.UIElement referenceVisual) where T : System.Windows.UIElement
    {
        return GetVisualChildDepthFirst<T>(referenceVisual);
    }

    /// <summary>
    /// Depth-first search that returns the first descendant of type T found in child order, or
    /// null.
    /// </summary>
    public static T GetVisualChildDepthFirst<T>(this System.Windows.UIElement referenceVisual) where T : System.Windows.UIElement
    {
        System.Windows.UIElement elementFound = null;
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(referenceVisual); ++i)
        {
            elementFound = VisualTreeHelper.GetChild(referenceVisual, i) as System.Windows.UIElement;
            if (elementFound != null)
            {
                if (elementFound is T)
                {
                    break;
                }
                else
                {
                    // The last child checked stays in elementFound when nothing matches, so the
                    // final as-cast is what turns a failed search into null.
                    elementFound = GetVisualChild<T>(elementFound);
                    if (elementFound != null)
                    {
                        if (elementFound is T)
                        {
                            break;
                        }
                    }
                }
            }
        }

        return elementFound as T;
    }

    /// <summary>
    /// Breadth-first search, so the shallowest match is returned; the start element itself is
    /// tested first.
    /// </summary>
    public static T GetVisualChildBreadthFirst<T>(this DependencyObject reference) where T : class
    {
        var fifo = new Queue<DependencyObject>();
        fifo.Enqueue(reference);

        while (fifo.Count > 0)
        {
            DependencyObject element = fifo.Dequeue();
            var match = element as T;
            if (match is not null)
            {
                return match;
            }

            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; ++i)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                fifo.Enqueue(child);
            }
        }

        return default;
    }

    public static bool IsVisualDescendent(System.Windows.UIElement parent, DependencyObject child)
    {
        if (parent is null || child is null)
            return false;

        var count = VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < count; i++)
        {
            // Children that are not UIElements become null, and the recursive call then returns
            // false for them.
            var current = VisualTreeHelper.GetChild(parent, i) as System.Windows.UIElement;
            if (current == child)
                return true;
            if (child is not null && IsVisualDescendent(current, child))
                return true;
        }

        return false;
    }
}

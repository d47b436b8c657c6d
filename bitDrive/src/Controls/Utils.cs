/*
 * Visual-tree search helpers. FindChild searches depth-first for the first descendant of type T
 * whose Name starts with childName, or any T when childName is null or empty. FindChilds runs the
 * same search as a sequence. FindParent climbs to the nearest ancestor of type T.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

#nullable disable
namespace Controls;

public static class Utils
{
  public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
  {
    if (parent == null)
      return (T) null;
    int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
    for (int index = 0; index < childrenCount; ++index)
    {
      DependencyObject child = VisualTreeHelper.GetChild(parent, index);
      // Only children that are not T are searched recursively. A T child that fails the name test
      // is not entered, so a match nested inside another T is not found.
      if (!(child is T))
      {
        T child1 = Utils.FindChild<T>(child, childName);
        if (child1 != null)
          return child1;
      }
      else
      {
        if (string.IsNullOrEmpty(childName))
          return child as T;
        FrameworkElement frameworkElement = child as FrameworkElement;
        // Prefix test: a childName of "PART_Gain" also matches "PART_GainSlider".
        if (frameworkElement != null && frameworkElement.Name.StartsWith(childName))
          return child as T;
      }
    }
    return (T) null;
  }

  public static System.Collections.Generic.IEnumerable<T> FindChilds<T>(
    DependencyObject parent,
    string childName)
    where T : DependencyObject
  {
    if (parent == null)
      yield break;
    int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
    T child1 = default (T);
    for (int childIndex = 0; childIndex < childrenCount; ++childIndex)
    {
      DependencyObject child = VisualTreeHelper.GetChild(parent, childIndex);
      if (!(child is T))
      {
        child1 = Utils.FindChild<T>(child, childName);
        if ((object) child1 != null)
          break;
      }
      else
      {
        if (string.IsNullOrEmpty(childName))
        {
          child1 = child as T;
          break;
        }
        FrameworkElement frameworkElement = child as FrameworkElement;
        if (frameworkElement != null && frameworkElement.Name.StartsWith(childName))
        {
          child1 = child as T;
          break;
        }
      }
    }
    // Yields exactly one element: the first match, or null when none is found.
    yield return child1;
  }

  public static T FindParent<T>(DependencyObject child) where T : DependencyObject
  {
    // The search starts at the visual parent, so the child itself is never returned, and it ends
    // with null at the root.
    DependencyObject parent = VisualTreeHelper.GetParent(child);
    if (parent == null)
      return (T) null;
    return parent is T ? parent as T : Utils.FindParent<T>(parent);
  }
}

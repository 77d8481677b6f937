/*
 * Searches a Xamarin.Forms layout tree depth-first for children whose runtime type is exactly the
 * given type, and returns either the first match or all matches. The search descends only into
 * children that are themselves layouts.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace NodeV2.Helpers
{
    public static class LayoutExtensions
    {
        public static Element GetChildElement(this Layout parent, Type elementType)
        {
            foreach (var child in parent.Children)
            {
                // Subclasses of elementType do not match. A matching child that is also a layout
                // is returned before its own children are searched.
                if (child.GetType() == elementType)
                {
                    return child;
                }
                if (child is Layout l)
                {
                    var found = l.GetChildElement(elementType);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        public static List<Element> GetAllChildElements(this Layout parent, Type elementType)
        {
            var result = new List<Element>();
            foreach (var child in parent.Children)
            {
                // A matching layout is added and then still searched, so matches nested inside it
                // follow it in the list.
                if (child.GetType() == elementType)
                {
                    result.Add(child);
                }
                if (child is Layout l)
                {
                    result.AddRange(l.GetAllChildElements(elementType));
                }
            }
            return result;
        }
    }
}

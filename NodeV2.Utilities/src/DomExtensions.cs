/*
 * Sets a named property on an XML element and all its descendants. It changes both attributes with
 * that name and the matching declaration inside each "style" attribute.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace NodeV2.Utilities
{
    public static class DomExtensions
    {
        /// <summary>
        /// If name is "style" itself, the first branch applies, so whole style attributes are
        /// replaced instead of edited.
        /// </summary>
        public static void SetPropertyValue(this XElement node, string name, string value)
        {
            var attributes = node.DescendantsAndSelf().SelectMany(e => e.Attributes())
                .Where(a => a.Name == name || a.Name == "style");
            foreach (var attribute in attributes)
            {
                if (attribute.Name == name)
                    attribute.Value = value;
                else
                {
                    ChangeStyle(name, value, attribute);
                }
            }
        }

        /// <summary>
        /// For example, style "color: red; width:10px" with name "width" and value "5px" becomes
        /// "color:red;width:5px". Entries that do not split into exactly two parts are dropped, and
        /// a property not already listed is not added.
        /// </summary>
        private static void ChangeStyle(string name, string value, XAttribute attr)
        {
            var props =
                from property in attr.Value.Split(new []{';'}, StringSplitOptions.RemoveEmptyEntries)
                let parts = property.Split(new [] {':'}, StringSplitOptions.RemoveEmptyEntries)
                where parts.Length == 2
                let propName = parts[0].Trim()
                select new
                {
                    propName,
                    parts
                };

            var kvs = from a in props
                select new
                {
                    Key = a.propName,
                    Value = a.propName == name
                        ? value
                        : a.parts[1].Trim()
                };

            attr.Value = string.Join(";", kvs.Select(v => v.Key + ":" + v.Value));
        }
    }
}

/*
 * Static WPF helpers that copy an element by writing it to XAML and parsing it back, search the
 * visual tree depth-first for the first descendant of a given type, and find a named element in
 * the logical tree.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;
using System.Xml;
using System.IO;

namespace BelbeTra.VendingMachines.Tagging.UI.Controls
{
    public static class Extensions
    {
        /// <summary>
        /// The copy holds only what XamlWriter serializes, so event handlers are not carried over,
        /// and the cast assumes the parsed root is a T.
        /// </summary>
        public static T Clone<T>(this T uiElement) where T : UIElement
        {
            return (T)XamlReader.Load(
                XmlReader.Create(
                    new StringReader(XamlWriter.Save(uiElement)), new XmlReaderSettings()
                )
            );
        }


        public static T GetChildOfType<T>(this DependencyObject depObj)
           where T : DependencyObject
        {
            if (depObj == null) return null;

            // A child's whole subtree is searched before its next sibling, so the first match in
            // that order is returned, or null if there is none.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }

        public static T GetChildByName<T>(this DependencyObject depObj, string elementName)
           where T : DependencyObject
        {
            if (depObj == null) return null;
            if (elementName == null) return null;

            return (T)LogicalTreeHelper.FindLogicalNode(depObj, elementName);
        }
    }
}

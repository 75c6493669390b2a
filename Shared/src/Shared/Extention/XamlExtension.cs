/*
 * Turns a XAML markup string into a live WPF element by parsing it with XamlReader under one
 * shared lock, so only one parse runs at a time. Null or empty input yields null, and so does
 * markup whose root is not the requested element type.
 */
using System;
using System.Windows;
using System.Windows.Markup;

namespace Shared.Extention
{
    public static class XamlExtension
    {
        private static object __toFrameworkElementLocker = new Object();
        public static FrameworkElement ToFrameworkElement(this String xamlString)
        {
            lock (__toFrameworkElementLocker)
            {
                if (string.IsNullOrEmpty(xamlString)) return null;
                return XamlReader.Parse(xamlString) as FrameworkElement;
            }
        }

        public static T ToObject<T>(this String xamlString) where T : FrameworkElement
        {
            lock (__toFrameworkElementLocker)
            {
                if (string.IsNullOrEmpty(xamlString)) return null;
                return XamlReader.Parse(xamlString) as T;
            }
        }
    }
}

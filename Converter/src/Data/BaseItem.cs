/*
 * Abstract root of converter data items, joining change notification with XElement output and
 * reporting this assembly's version.
 */
using System;
using System.Reflection;
using System.Xml.Linq;
using Contracts;
using Shared.Base;

namespace Converter.Data
{
    public abstract class BaseItem : BasePropertyChanged, IToXElement
    {
        public abstract XElement ToXElement();

        protected Version getCurrentAssemblyVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}

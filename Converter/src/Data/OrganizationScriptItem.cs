/*
 * Abstract base for the organization add, delete and edit steps. Each step supplies a deep Clone
 * and its own XML element.
 */
using System;
using Shared;
using Shared.Utils;
using System.Windows;

using System.Xml.Linq;
using Contracts;

namespace Converter.Data
{
    /// <summary>
    /// Базовый тип скрипта обработки организаций
    /// </summary>
    public abstract class OrganizationScriptItem : IToXElement
    {
        public abstract OrganizationScriptItem Clone();
        public abstract XElement ToXElement();
    }
}

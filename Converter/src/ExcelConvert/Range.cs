/*
 * Cell range held as comma-separated text in Value and split on request into LocalRange parts. The
 * parts can then be adjusted and joined back into Value.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Contracts;

namespace Converter.ExcelConvert
{
    /// <summary>
    /// Диапазон ячеек
    /// </summary>
    public class Range : IToXElement
    {
        private List<LocalRange> _localRanges; 

        public IEnumerable<LocalRange> LocalRanges
        {
            get { return _localRanges; }
        }

        /// <summary>
        /// Значение диапазона
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Диапазон состоит из 1 ячейки
        /// </summary>
        public bool IsSingleCell
        {
            get
            {
                // True only for exactly one part whose start and stop cells are equal; before
                // InitLocalRanges it is false.
                if (_localRanges == null) return false;
                if ((_localRanges.Count > 1) || _localRanges.Count == 0) return false;
                var lr = _localRanges[0];
                return lr.StartCell.Equals(lr.StopCell);
            }
        }

        public void InitLocalRanges()
        {
            // An empty Value leaves LocalRanges null, so IsSingleCell stays false and
            // RecalculateValue does nothing.
            if (String.IsNullOrEmpty(Value)) return;
            if (_localRanges != null)
                throw new InvalidOperationException("LocalRanges alredy initialized");
            _localRanges = new List<LocalRange>();
            // Empty pieces are dropped, so two commas in a row produce no empty part.
            var splits = Value.Split(new[] { "," },StringSplitOptions.RemoveEmptyEntries);
            foreach (var s in splits) _localRanges.Add(LocalRange.Parse(s));
        }

        public void RecalculateValue()
        {
            string value = "";
            if (_localRanges == null) return; 
            foreach (var lr in _localRanges)
            {
                // Every call runs DecreaseIndex on each part before joining, so calling twice
                // applies it twice.
                lr.DecreaseIndex();
                if (value.Length != 0) value = String.Format("{0},", value);
                value = String.Format("{0}{1}", value, lr.GetStringValue());
            }
            Value = value;
        }

        public virtual XElement ToXElement()
        {
            return new XElement("Range", Value);
        }
    }
}

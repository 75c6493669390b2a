/*
 * Holds reminder-template input: the template, its start time and per-year interval entries, each
 * identified by a composite key.
 */
using System;
using System.Collections.Generic;

namespace MonitoringInput
{
    public class RemindTemplateArgs
    {        
        public RemindTemplateArgs()
        {
            // Starts empty so callers can add intervals without a null check.
            IntervalsByYear = new List<IntervalArg>();
        }

        public string TemplateFileName { get; set; }

        public System.Xml.Linq.XElement Template { get; set; }

        public System.Collections.Generic.List<IntervalArg> IntervalsByYear { get; set; }

        public DateTime StartedAt { get; set; }
    }

    public class IntervalArg
    {
        public IntervalArg(string templateCode)
        {
            TemplateCode = templateCode;
        }

        public string TemplateCode { get; set; }

        public int Year { get; set; }

        public Converter.ExcelConvert.Interval Interval { get; set; }

        public bool IsExistReport { get; set; }
        
        public bool IsDeliveryIntervalClosed { get; set; }

        public string Key
        {
            get
            {
                // Joins code, year and interval name with underscores, e.g. code "A", Year 1 and
                // interval "Q1" give "A_1_Q1"; Interval must be set first or this throws
                // NullReferenceException.
                return string.Format("{0}_{1}_{2}", TemplateCode, Year, Interval.Name);
            }
        }
    }
}

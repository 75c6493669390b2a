/*
 * Reads peak-level entries from XML. Each PeakLevel element gives PercentChange and Code
 * attributes and Left and Right child elements, and any that are absent keep a default.
 * LoadFromFile(fileName) collects every PeakLevel child of the root. The parameterless overload
 * reads the configured file, logs any failure and rethrows it. All three static methods lock one
 * object, which is safe to nest since the lock is re-entrant.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Collections;
using Converter;

namespace MonitoringInput.Dictionary {
    public class PeakLevel {

        #region Properties

        public float PercentChange { get; set; }

        public string Code { get; set; }

        public int Left { get; set; }

        public int? Right { get; set; }

        #endregion 

        #region Constructors

        public PeakLevel() {
        }

        #endregion

        #region Public

        public static PeakLevel Parse(XElement e) {
            lock (__locker) {
                // Defaults apply to absent parts: <PeakLevel Code="A"><Left>5</Left></PeakLevel>
                // gives Code "A", Left 5, Right null, PercentChange 0.
                PeakLevel peakLevel = new PeakLevel() { Code = null, Left = 0, Right = null, PercentChange = 0 };
                // float.Parse uses the current culture, so the file's decimal separator must match
                // it; malformed numbers throw FormatException.
                if (e.Attribute("PercentChange") != null)
                    peakLevel.PercentChange = float.Parse(e.Attribute("PercentChange").Value);
                if (e.Attribute("Code") != null)
                    peakLevel.Code = e.Attribute("Code").Value;
                if (e.Element("Left") != null)
                    peakLevel.Left = int.Parse(e.Element("Left").Value);
                if (e.Element("Right") != null)
                    peakLevel.Right = int.Parse(e.Element("Right").Value);

                return peakLevel;
            }
        }

        public static IEnumerable<PeakLevel> LoadFromFile(string fileName) {
            lock (__locker) {
                XElement root = XElement.Parse(Converter.Utils.ReadFile(fileName));
                List<PeakLevel> list = new List<PeakLevel>();
                // Only direct children of the root are read, and a root without them gives an
                // empty list.
                foreach (XElement el in root.Elements("PeakLevel"))
                    list.Add(PeakLevel.Parse(el));
                return list;
            }
        }

        public static IEnumerable<PeakLevel> LoadFromFile() {
            lock (__locker) {
                try {
                    // A missing file becomes a FileNotFoundException, which is logged and rethrown
                    // like any other error.
                    if (!File.Exists(ConfigHelper.PeakLevelsFileName))
                        throw new FileNotFoundException(String.Format("Файл \"{0}\" не найден", ConfigHelper.PeakLevelsFileName));

                    return PeakLevel.LoadFromFile(ConfigHelper.PeakLevelsFileName);
                }
                catch (Exception ex) {
                    Logger.Instance.Save(ex);
                    throw;
                }
            }
        }

        #endregion

        #region Private

        static object __locker = new object();

        #endregion

    }

}

/*
 * Static helpers for parsing hex colors, polling, reading and writing files, and computing
 * checksums for reports and XML files. Every public method takes one shared static lock, so all
 * calls are serialized across threads. Methods that call others here, such as SaveCheckSum calling
 * ReadFile and WriteFile, re-enter that lock on the same thread, which Monitor permits. String
 * checksums are built by formatting fields into one text, hashing it with HashMethods.DJBHash and
 * returning the result as decimal text.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Media;
using System.Xml.Linq;
using Contracts;
using Converter.Data;
using Converter.ExcelConvert;
using Shared;
using Shared.Utils;

namespace Converter
{
	public class Utils
	{
		private static object __locker = new object();

		/// <summary>
		/// Parses "RRGGBB" hex with an optional leading '#': "#FF8000" gives R 255, G 128, B 0.
		/// Characters after the sixth digit are ignored, null gives black, and an empty or shorter
		/// string throws.
		/// </summary>
		public static Color ColorFromStr(string colorStr)
		{
			lock (__locker)
			{
				if (colorStr == null)
					return Colors.Black;

				if (colorStr[0] == '#')
					colorStr = colorStr.Substring(1, colorStr.Length - 1);

				string r = colorStr.Substring(0, 2);
				string g = colorStr.Substring(2, 2);
				string b = colorStr.Substring(4, 2);

				Color color = Color.FromRgb(Byte.Parse(r, System.Globalization.NumberStyles.HexNumber),
					Byte.Parse(g, System.Globalization.NumberStyles.HexNumber),
					Byte.Parse(b, System.Globalization.NumberStyles.HexNumber));

				return color;
			}
		}

		/// <summary>
		/// Polls every 200 ms until the file can be read or the waited time reaches the timeout,
		/// then checks once more. With the default 1000 it sleeps at most five times, holding the
		/// shared lock throughout, so other Utils calls wait.
		/// </summary>
		public static bool IsFileAvailable(string fileName, int timeOutMillSec = 1000)
		{
			lock (__locker)
			{
				int currentTime = 0;
				int timeOut = 200;
				while (!isFileAvailable(fileName) && currentTime < timeOutMillSec)
				{
					currentTime += timeOut;
					Thread.Sleep(timeOut);
				}

				if (isFileAvailable(fileName))
					return true;

				return false;
			}
		}
		/// <summary>
		/// The file counts as available when it opens for reading while allowing only other readers
		/// and can be read to the end; any exception, such as another process holding write access,
		/// returns false.
		/// </summary>
		private static bool isFileAvailable(string fileName)
		{
			lock (__locker)
			{
				try
				{
					using (FileStream fs = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						using (StreamReader sr = new StreamReader(fs, Encoding.UTF8))
						{
							sr.ReadToEnd();
							sr.Close();
						}
						fs.Close();
					}
					return true;
				}
				catch
				{
					return false;
				}
			}
		}

		public static string ReadFile(string fileName)
		{
			lock (__locker)
			{
				using (FileStream fs = File.OpenRead(fileName))
				{
					string val;
					using (StreamReader sr = new StreamReader(fs, Encoding.UTF8))
					{
						val = sr.ReadToEnd();
						sr.Close();
					}
					fs.Close();
					return val;
				}
			}
		}

		public static byte[] ReadFileBinary(string fileName)
		{
			lock (__locker)
			{
				using (FileStream fs = File.OpenRead(fileName))
				{
					using (MemoryStream ms = new MemoryStream())
					{
						StreamUtils.SendStream(fs, ms);
						return ms.ToArray();
					}
				}
			}
		}

		/// <summary>
		/// The file is deleted first because OpenWrite does not truncate, so shorter text would
		/// otherwise leave old bytes at the end; Encoding.UTF8 also writes a byte-order mark.
		/// </summary>
		public static void WriteFile(string fileName, string value)
		{
			lock (__locker)
			{
				if (File.Exists(fileName))
					File.Delete(fileName);

				using (FileStream fs = File.OpenWrite(fileName))
				{
					using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
					{
						sw.Write(value);
					}
				}
			}
		}

		public static void WriteFileBinary(string fileName, byte[] data)
		{
			lock (__locker)
			{
				if (File.Exists(fileName))
				{
					// Clearing the attributes lets a read-only file be deleted.
					File.SetAttributes(fileName, FileAttributes.Normal);
					File.Delete(fileName);
				}

				using (FileStream fs = File.OpenWrite(fileName))
				{
					using (BinaryWriter bw = new BinaryWriter(fs))
					{
						bw.Write(data);
						bw.Flush();
					}
				}
			}
		}

		public static string GenerateCheckSumForEmptyReport(string codeFrom, string codeTo, string codeTemplate, string revisionTemplate, string codeMember,
			TransportEnum transport, int year, Interval interval, bool isLogged = false)
		{
			lock (__locker)
			{
				// The interval's end moves to the last day of its End month in the given year:
				// End.Month 4 gives day 30, and End.Month 12 rolls into the next year and back to
				// day 31 of month 12.
				Interval intervalCurrent = interval.Clone();
				DateTime end = new DateTime(year, intervalCurrent.End.Month, 1).AddMonths(1);
				DateTime dayCurrent = end.AddDays(-1);
				intervalCurrent.End.Day = dayCurrent.Day;
				intervalCurrent.End.Month = dayCurrent.Month;

				// Fields are joined with ';' after an "EmptyReport" prefix, so changing any field,
				// their order or their format changes the hash.
				string data = string.Format("EmptyReport{0};{1};{2};{3};{4};{5};{6};{7};{8};{9};{10}", codeFrom, codeTo, codeTemplate, revisionTemplate, codeMember,
					transport, year, intervalCurrent.Start.Month, intervalCurrent.Start.Day, intervalCurrent.End.Month, intervalCurrent.End.Day);

				if (isLogged)
					AlertManager.RaiseExternalMessage(null, data);

				UInt32 hash = HashMethods.DJBHash(data, (UInt32)data.Length);
				return string.Format("{0}", hash.ToString());
			}
		}

		public static string GenerateResponseKod(Cell cell, Guid idTemplate, string codeReportCreator, string codeResponseCreator,
			TransportEnum transport, int year, Interval interval, bool isLogged = false)
		{
			lock (__locker)
			{
				string value = "";
				if (cell.Value != null)
					value = cell.Value.ToString();

				// Same end-of-month adjustment as in GenerateCheckSumForEmptyReport.
				Interval intervalCurrent = interval.Clone();
				DateTime end = new DateTime(year, intervalCurrent.End.Month, 1).AddMonths(1);
				DateTime dayCurrent = end.AddDays(-1);
				intervalCurrent.End.Day = dayCurrent.Day;
				intervalCurrent.End.Month = dayCurrent.Month;

				// The text starts with the cell's "R{row}C{col}" form, as in "R2C8v=" followed by
				// the value, which is empty when null.
				string data = string.Format("{0}v={1};{2};{3};{4};{5};{6};{7};{8};{9};{10}", cell.ToString(), value,
					idTemplate, codeReportCreator, codeResponseCreator, transport,
					year, intervalCurrent.Start.Month, intervalCurrent.Start.Day, intervalCurrent.End.Month, intervalCurrent.End.Day);

				if (isLogged)
					AlertManager.RaiseExternalMessage(null, data);

				UInt32 hash = HashMethods.DJBHash(data, (UInt32)data.Length);
				return string.Format("{0}", hash.ToString());
			}
		}

		public static void SaveCheckSum(string fileName)
		{
			lock (__locker)
			{
				if (!File.Exists(fileName))
					throw new FileNotFoundException(string.Format("File \"{0}\" not found", fileName));

				string xml = ReadFile(fileName);
				XElement root = XElement.Parse(xml);

				XElement propertiesElem = root.Element("Properties");
				// Properties is created before hashing, so the hashed text has the same shape
				// ValidateCheckSum sees after it removes CheckSum.
				if (propertiesElem == null)
				{
					propertiesElem = new XElement("Properties");
					root.Add(propertiesElem);
				}

				XElement checkSumElem = propertiesElem.Element("CheckSum");
				// Any old CheckSum is removed so that it is not part of its own hash.
				if (checkSumElem != null)
					checkSumElem.Remove();

				var xmlNoCheckSum = root.ToString();
				UInt32 hash = HashMethods.DJBHash(xmlNoCheckSum, (UInt32)xmlNoCheckSum.Length);

				checkSumElem = new XElement("CheckSum");
				checkSumElem.Value = hash.ToString();

				propertiesElem.Add(checkSumElem);

				// The file is rewritten in XElement's indented ToString form, the same form both
				// hashes are taken over.
				WriteFile(fileName, root.ToString());
			}
		}

		public static UInt32 GetFileCheckSum(string fileName)
		{
			lock (__locker)
			{
				using (FileStream fs = File.OpenRead(fileName))
				{
					using (BinaryReader br = new BinaryReader(fs))
					{
						// The hash starts at 5381 and becomes hash*33 + byte for each byte,
						// wrapping modulo 2^32 in an unchecked context; a one-byte file holding 65
						// gives 5381*33+65 = 177638.
						UInt32 hash = 5381;
						int bufferLen = 1024;
						byte[] buffer = new byte[bufferLen];
						int length = 0;
						while ((length = br.Read(buffer, 0, bufferLen)) > 0)
						{
							for (int i = 0; i < length; i++)
							{
								hash = ((hash << 5) + hash) + buffer[i];
							}
						}

						return hash;
					}
				}
			}
		}

		public static CheckSumValidEnum ValidateCheckSum(string fileName)
		{
			lock (__locker)
			{
				// None means there is no Properties, no CheckSum or an empty one; otherwise the
				// stored decimal text is compared with the hash of the document after CheckSum is
				// removed.
				CheckSumValidEnum result = CheckSumValidEnum.None;

				if (!File.Exists(fileName))
					throw new FileNotFoundException(string.Format("File \"{0}\" not found", fileName));

				string xml = ReadFile(fileName);
				XElement root = XElement.Parse(xml);

				XElement propertiesElem = root.Element("Properties");
				if (propertiesElem == null)
					return CheckSumValidEnum.None;

				XElement checkSumElem = propertiesElem.Element("CheckSum");
				if (checkSumElem == null)
					return result;

				if (string.IsNullOrEmpty(checkSumElem.Value))
					return result;

				string checkSum = checkSumElem.Value;
				checkSumElem.Remove();

				var xmlNoCheckSum = root.ToString();

				result = (HashMethods.DJBHash(xmlNoCheckSum, (UInt32)xmlNoCheckSum.Length).ToString() ==
				checkSum) ? CheckSumValidEnum.Valid : CheckSumValidEnum.Invalid;

				return result;
			}
		}

		public static string GetReportStorageItemCheckSum(Report report, bool isLogged = false)
		{
			lock (__locker)
			{
				if (report == null)
					throw new ArgumentNullException("report can't be null");

				// SendDate is formatted as zero-padded fields, year first, so the text does not
				// depend on culture date settings.
				string sendDateStr = string.Format("{0:D4}.{1:D2}.{2:D2} {3:D2}:{4:D2}:{5:D2}",
					report.SendDate.Year, report.SendDate.Month, report.SendDate.Day,
					report.SendDate.Hour, report.SendDate.Minute, report.SendDate.Second);

				// Fields are concatenated without separators, and the period contributes only its
				// interval name.
				string forCheckSum = string.Format("{0}{1}{2}{3}{4}{5}", report.CodeFrom, report.CodeTo, report.Code, report.Year, report.Period.Interval.Name,
					sendDateStr);

				UInt32 hash = HashMethods.DJBHash(forCheckSum, (UInt32)forCheckSum.Length);

				if (isLogged)
					AlertManager.RaiseExternalMessage(null, forCheckSum);

				return hash.ToString();
			}
		}

		public static string GetDMYfullTimeString(DateTime data)
		{
			lock (__locker)
			{
				// Produces "dd.MM.yyyy HH:mm:ss" with zero padding and no fractional seconds.
				return string.Format("{0:D2}.{1:D2}.{2:D4} {3:D2}:{4:D2}:{5:D2}", data.Day, data.Month, data.Year, data.Hour, data.Minute, data.Second);
			}
		}
	}
}

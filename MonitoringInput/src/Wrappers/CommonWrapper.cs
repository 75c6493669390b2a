/*
 * Wraps one parsed document of any supported kind as a bindable row, holding its file path, kind,
 * creation date, sender, error and warning text, and report-check status. Every settable property
 * stores its value and raises change notifications for itself and for each computed property
 * derived from it. This lets bound views refresh the derived flags, texts and brush together.
 * ParseFromFile is the entry point from disk: it picks a parser by file extension, then gathers
 * the date, sender and checksum outcome before building the wrapper. Clone produces a detached
 * copy, and IsReportDelivered links a report row to the delivery tickets held in local storage.
 */
using System.IO;
using Converter;
using Converter.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MonitoringInput;
using MonitoringInput.Distribute;
using Microsoft.Win32;
using Zip;
using Shared.Base;

namespace MonitoringInput.Wrappers
{
	/// <summary>
	/// The wrapped document, exposed by the base as Data, is a BaseItemData and may be null.
	/// ParseFromFile creates data packs and files with unrecognised extensions without one.
	/// </summary>
	public class CommonWrapper : BaseWrapper<BaseItemData>
	{
		/// <summary>
		/// Progress counters for an operation on this document; ParseFromFile starts them at 0 of
		/// 1.
		/// </summary>
		private int _currProgressValue;
		public int CurrProgressValue
		{
			get { return _currProgressValue; }
			set
			{
				_currProgressValue = value;
				RaisePropertyChanged("CurrProgressValue");
			}
		}

		private int _totalProgressValue;
		public int TotalProgressValue
		{
			get { return _totalProgressValue; }
			set
			{
				_totalProgressValue = value;
				RaisePropertyChanged("TotalProgressValue");
			}
		}

		private bool _isSelected ;
		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				_isSelected = value;
				RaisePropertyChanged("IsSelected");
			}
		}

		private bool _isNewReportSoon;
		public bool IsNewReportSoon
		{
			get { return _isNewReportSoon; }
			set
			{
				_isNewReportSoon = value;
				RaisePropertyChanged("IsNewReportSoon");
			}
		}

		private string _fullFileName;
		public string FullFileName
		{
			get { return _fullFileName; }
			set
			{
				_fullFileName = value;
				// Also notifies the derived FileName, so a view bound to the short name updates
				// whenever the path changes.
				RaisePropertyChanged("FullFileName", "IsInStorage", "FileName");
			}
		}

		/// <summary>
		/// Null for a null or empty path; otherwise only the last path segment, so dir\a.rptm gives
		/// a.rptm.
		/// </summary>
		public string FileName
		{
			get
			{
				if (string.IsNullOrEmpty(FullFileName)) return null;
				return Path.GetFileName(FullFileName);
			}
		}


		private DocTypeEnum _docType;
		public DocTypeEnum DocType
		{
			get { return _docType; }
			set
			{
				_docType = value;
				// Every Is* kind flag below is computed from DocType, so all of them are raised
				// here. A new flag needs its name added to this list, or bindings to it will not
				// refresh.
				RaisePropertyChanged("DocType", "IsReport", "IsTemplate", "IsRequest", "IsResponse", "IsTicket", "IsChangeData", "IsPermissionOnEmptyRequest", "IsPermissionOnEmptyResponses", "IsDataPack");
			}
		}

		private string _docTypeText;
		public string DocTypeText
		{
			get { return _docTypeText; }
			set
			{
				_docTypeText = value;
				RaisePropertyChanged("DocTypeText");
			}
		}


		private DateTime _creationDate;
		public DateTime CreationDate
		{
			get { return _creationDate; }
			set
			{
				_creationDate = value;
				RaisePropertyChanged("CreationDate", "CreationDateText");
			}
		}

		/// <summary>
		/// Builds a zero-padded day.month.year hour:minute:second string on a 24-hour clock, so day
		/// 5 and hour 7 become 05 and 07. It is recomputed on each read and refreshed through the
		/// CreationDate setter.
		/// </summary>
		public string CreationDateText
		{
			get { return string.Format(@"{0:D2}.{1:D2}.{2:D4} {3:D2}:{4:D2}:{5:D2}", CreationDate.Day, CreationDate.Month, CreationDate.Year, CreationDate.Hour, CreationDate.Minute, CreationDate.Second); }
		}

		/// <summary>
		/// Computed on every read by scanning the received tickets in the local storage instance;
		/// the result is not cached, so each read repeats the scan.
		/// </summary>
		public bool IsReportDelivered
		{
			get
			{
				// Non-report rows return false before Data is cast, so the cast below is made only
				// when the kind says Report.
				if (!IsReport) return false;
				Report report = Data as Report;
				// Each ticket is paired with its source data cast to Report, which yields null for
				// other data kinds. That is why the SourceDataType test comes first in the &&
				// chain, so report fields are read only after it passes. A ticket counts only when
				// it is a delivery ticket whose report matches this one on Id, Code, period
				// interval, Year, Revision, CodeFrom and CodeTo. A ticket differing only in
				// Revision, for example, is not a match.
				IEnumerable<Ticket> resTicketNumbers = from a in (LocalStorage.Storage.Instance.Tickets.Receive.Select(t => new
				                                                                                                             	{
				                                                                                                             		t,
				                                                                                                             		r = t.SourceData as Report
				                                                                                                             	}))
				                                       where (a.t.SourceDataType == SourceDataTypeEnum.Report && a.t.TicketType == TicketTypeEnum.Deliver && a.r.Id == report.Id && a.r.Code == report.Code && a.r.Period.Interval.Equals(report.Period.Interval) && a.r.Year == report.Year && a.r.Revision == report.Revision && a.r.CodeFrom == report.CodeFrom && a.r.CodeTo == report.CodeTo)
				                                       select a.t;
				// True as soon as one matching ticket is found, because Any stops the lazy query
				// at the first hit.
				return resTicketNumbers.Any();
			}
		}

		public bool IsReport
		{
			get
			{
				return DocType == DocTypeEnum.Report;
			}
		}

		public bool IsTemplate
		{
			get { return DocType == DocTypeEnum.Template; }
		}

		public bool IsRequest
		{
			get { return DocType == DocTypeEnum.Request; }
		}

		public bool IsPermissionOnEmptyRequest
		{
			get { return DocType == DocTypeEnum.PermissionOnEmptyRequest; }
		}

		public bool IsResponse
		{
			get { return DocType == DocTypeEnum.Response; }
		}

		public bool IsPermissionOnEmptyResponses
		{
			get { return DocType == DocTypeEnum.PermissionOnEmptyResponse; }
		}

		public bool IsTicket
		{
			get { return DocType == DocTypeEnum.Ticket; }
		}

		public bool IsChangeData
		{
			get { return DocType == DocTypeEnum.ChangeData; }
		}

		public bool IsDataPack
		{
			get { return DocType == DocTypeEnum.DataPack; }
		}

		private string _senderText;
		public string SenderText
		{
			get { return _senderText; }
			set
			{
				_senderText = value;
				RaisePropertyChanged("SenderText");
			}
		}

		private string _errorText;
		public string ErrorText
		{
			get { return _errorText; }
			set
			{
				_errorText = value;
				RaisePropertyChanged("ErrorText", "HasError");
			}
		}

		/// <summary>
		/// An empty string counts the same as null, so clearing ErrorText with either value turns
		/// HasError off.
		/// </summary>
		public bool HasError
		{
			get { return !string.IsNullOrEmpty(ErrorText); }
		}

		#region CheckReport
		/// <summary>
		/// These four flags each test for one specific CheckReportResult value and are refreshed by
		/// its setter.
		/// </summary>
		public bool HasWrongTemplateVersion
		{
			get { return CheckReportResult == CheckReportEnum.WrongReportTemplateVersion; }
		}
		public bool HasNotUploadDate
		{
			get { return CheckReportResult == CheckReportEnum.ReportNotUploadDate; }
		}
		public bool HasDiffFGO
		{
			get { return CheckReportResult == CheckReportEnum.DiffFGO; }
		}
		public bool HasInvalidSubtree
		{
			get { return CheckReportResult == CheckReportEnum.InvalidSubtree; }
		}
		#endregion

		private string _warningText;
		public string WarningText
		{
			get { return _warningText; }
			set
			{
				_warningText = value;
				RaisePropertyChanged("WarningText", "HasWarning");
			}
		}

		/// <summary>
		/// Same rule as HasError: a null or empty WarningText means no warning.
		/// </summary>
		public bool HasWarning
		{
			get { return !string.IsNullOrEmpty(WarningText); }
		}

		private CheckReportEnum _checkReportResult;
		public CheckReportEnum CheckReportResult
		{
			get { return _checkReportResult; }
			set
			{
				_checkReportResult = value;
				// Raises every text, brush and flag computed from the result, so one assignment
				// updates all bound status displays.
				RaisePropertyChanged("CheckReportResult", "CheckReportText", "CheckReportBrush", "HasErrorCheckReport", "HasWrongTemplateVersion", "HasNotUploadDate", "HasDiffFGO", "HasInvalidSubtree");
			}
		}

		public bool HasErrorCheckReport
		{
			get { return CheckReportResult == CheckReportEnum.Error; }
		}

		public string CheckReportText
		{
			get
			{
				// Maps each result to Russian display text; NoStatus and any value without its own
				// case share the same text.
				switch (CheckReportResult)
				{
					case CheckReportEnum.OK:
						return "Нет ошибок";
					case CheckReportEnum.Error:
						return "Есть ошибки";
					case CheckReportEnum.InProcess:
						return "Проверяется";
					case CheckReportEnum.Unchcked:
						return "Не проверен";
					case CheckReportEnum.WrongReportTemplateVersion:
						return "Не соответствует версия шаблона";
					case CheckReportEnum.ReportNotUploadDate:
						return "Не указана дата отправки";
					case CheckReportEnum.DiffFGO:
						return "Различны признаки ФГО организации и отчета";
					case CheckReportEnum.InvalidSubtree:
						return "Не принята структура поддерева";
					case CheckReportEnum.NoStatus:
						return "Без статуса";
					case CheckReportEnum.NoCheckSum:
						return "Нет контрольной суммы";
					case CheckReportEnum.InvalidCheckSum:
						return "Ошибочная контрольная сумма";
					default:
						return "Без статуса";
				}
			}
		}

		/// <summary>
		/// Colours by severity. Red covers Error, wrong template version, missing upload date and
		/// both checksum failures. Brown covers DiffFGO and InvalidSubtree, blue means in process,
		/// dark green OK, gray NoStatus and black everything else. A new brush is created on every
		/// read.
		/// </summary>
		public Brush CheckReportBrush
		{
			get
			{
				switch (CheckReportResult)
				{
					case CheckReportEnum.OK:
						return new SolidColorBrush(Colors.DarkGreen);
					case CheckReportEnum.Error:
						return new SolidColorBrush(Colors.Red);
					case CheckReportEnum.InProcess:
						return new SolidColorBrush(Colors.Blue);
					case CheckReportEnum.Unchcked:
						return new SolidColorBrush(Colors.Black);
					case CheckReportEnum.WrongReportTemplateVersion:
						return new SolidColorBrush(Colors.Red);
					case CheckReportEnum.ReportNotUploadDate:
						return new SolidColorBrush(Colors.Red);
					case CheckReportEnum.DiffFGO:
						return new SolidColorBrush(Colors.Brown);
					case CheckReportEnum.InvalidSubtree:
						return new SolidColorBrush(Colors.Brown);
					case CheckReportEnum.NoStatus:
						return new SolidColorBrush(Colors.Gray);
					case CheckReportEnum.NoCheckSum:
						return new SolidColorBrush(Colors.Red);
					case CheckReportEnum.InvalidCheckSum:
						return new SolidColorBrush(Colors.Red);
					default:
						return new SolidColorBrush(Colors.Black);
				}
			}
		}

		private string _checkReportErrorDescription;
		public string CheckReportErrorDescription
		{
			get { return _checkReportErrorDescription; }
			set
			{
				_checkReportErrorDescription = value;
				RaisePropertyChanged("CheckReportErrorDescription", "CheckReportErrorDescriptionShort");
			}
		}

		/// <summary>
		/// A null description passes through as null.
		/// </summary>
		public string CheckReportErrorDescriptionShort
		{
			get
			{
				if (CheckReportErrorDescription == null)
				{
					return CheckReportErrorDescription;
				}
				else
				{
					// Below 512 characters the text is returned unchanged. From 512 up it is cut
					// to the first 512 and given a trailing ellipsis, so both 600 and exactly 512
					// characters become 515.
					if (CheckReportErrorDescription.Length < 512) return CheckReportErrorDescription;
					else return string.Format("{0}...", CheckReportErrorDescription.Substring(0, 512));
				}
			}
		}

		public CommonWrapper(BaseItemData data)
			: base(data)
		{
		}

		/// <summary>
		/// Copies the data through its own Clone when present, then every stored display field via
		/// the property setters, so the copy raises its own notifications. The progress counters
		/// are left at their defaults.
		/// </summary>
		public CommonWrapper Clone()
		{
			CommonWrapper cw = new CommonWrapper(Data != null ? (BaseItemData)Data.Clone() : null)
			                   	{
			                   		FullFileName = FullFileName,
			                   		DocType = DocType,
			                   		DocTypeText = DocTypeText,
			                   		CreationDate = CreationDate,
			                   		SenderText = SenderText,
			                   		ErrorText = ErrorText,
			                   		WarningText = WarningText,
			                   		CheckReportResult = CheckReportResult,
			                   		CheckReportErrorDescription = CheckReportErrorDescription,
			                   		IsNewReportSoon = IsNewReportSoon,
			                   		IsSelected = IsSelected
			                   	};
			return cw;
		}

// Create new wrapper from file name
		static private object __locker = new object();

		/// <summary>
		/// Builds a wrapper for a file on disk by choosing the parser from the extension; the
		/// result always carries progress 0 of 1.
		/// </summary>
		static public CommonWrapper ParseFromFile(string fileName)
		{
			// Calls from any thread run one at a time under a lock that is static to this class.
			// The lock covers parsing, unzipping and wrapper construction.
			lock (__locker)
			{
				// Display names for each kind this method can produce, including Unknown. The
				// lookup at the end throws KeyNotFoundException for any kind missing here.
				Dictionary<DocTypeEnum, string> dictionaryDocType = new Dictionary<DocTypeEnum, string>
				                                                    	{
				                                                    		{DocTypeEnum.Unknown, "Не определен"},
				                                                    		{DocTypeEnum.Report, "Отчет"},
				                                                    		{DocTypeEnum.Request, "Запрос"},
				                                                    		{DocTypeEnum.Response, "Ответ"},
				                                                    		{DocTypeEnum.Template, "Шаблон"},
				                                                    		{DocTypeEnum.Ticket, "Квитанция"},
				                                                    		{DocTypeEnum.UserInfo, "Пользователь"},
				                                                    		{DocTypeEnum.ChangeData, "Изменение данных"},
				                                                    		{DocTypeEnum.PermissionOnEmptyRequest, "Запрос на отсутствие отчета организации в консолидированном отчете"},
				                                                    		{DocTypeEnum.PermissionOnEmptyResponse, "Ответ на запрос об отсутствии отчета организации в консолидированном отчете"},
				                                                    		{DocTypeEnum.DataPack, "Пакет обновления данных"}
				                                                    	};

				// Defaults for an unrecognised extension: no data, Unknown kind, the current time
				// as creation date and an unchecked report status.
				BaseItemData data = null;
				DocTypeEnum docType = DocTypeEnum.Unknown;
				string warningText = null;
				string errorText = null;
				DateTime creationDate = DateTime.Now;
				string senderText = null;

				CheckSumValidEnum checkSum = CheckSumValidEnum.None;
				CheckReportEnum checkReportResult = CheckReportEnum.Unchcked;

				// The extension comparison is exact and case-sensitive, so ".RPTM" falls through
				// to the defaults.
				switch (Path.GetExtension(fileName))
				{
					case ".rptm":
						docType = DocTypeEnum.Report;
						data = Report.ParseFromFile(fileName);
						// Only reports and templates get a checksum check. None leaves a warning
						// and NoCheckSum, Invalid leaves an error and InvalidCheckSum, and any
						// other result keeps the status Unchcked.
						checkSum = Converter.Utils.ValidateCheckSum(fileName);
						creationDate = (data as Report).StoreDate;
						if (checkSum == CheckSumValidEnum.None)
						{
							warningText = string.Format("В документе не указана контрольная сумма");
							checkReportResult = CheckReportEnum.NoCheckSum;
						}
						else if (checkSum == CheckSumValidEnum.Invalid)
						{
							errorText = string.Format("В документе указана ошибочная контрольная сумма");
							checkReportResult = CheckReportEnum.InvalidCheckSum;
						}
						break;
					case ".mrpt":
						docType = DocTypeEnum.Template;
						data = Template.ParseFromFile(fileName);
						checkSum = Converter.Utils.ValidateCheckSum(fileName);
						creationDate = (data as Template).CreationDate;
						if (checkSum == CheckSumValidEnum.None)
						{
							warningText = string.Format("В документе не указана контрольная сумма");
							checkReportResult = CheckReportEnum.NoCheckSum;
						}
						else if (checkSum == CheckSumValidEnum.Invalid)
						{
							errorText = string.Format("В документе указана ошибочная контрольная сумма");
							checkReportResult = CheckReportEnum.InvalidCheckSum;
						}
						break;
					// Requests, responses, tickets, user info, data changes and the two permission
					// kinds take their creation date from the parsed document and carry no
					// checksum status.
					case ".mreq":
						data = PwdRequest.ParseFromFile(fileName);
						creationDate = (data as PwdRequest).CreationDate;
						docType = DocTypeEnum.Request;
						break;
					case ".mres":
						data = PwdResponse.ParseFromFile(fileName);
						creationDate = (data as PwdResponse).CreationDate;
						docType = DocTypeEnum.Response;
						break;
					case ".mtic":
						data = Ticket.ParseFromFile(fileName);
						creationDate = (data as Ticket).CreationDate;
						docType = DocTypeEnum.Ticket;
						break;
					case ".mufo":
						data = Converter.Data.UserInformation.ParseFromFile(fileName);
						creationDate = (data as Converter.Data.UserInformation).CreationDate;
						docType = DocTypeEnum.UserInfo;
						break;
					case ".mdata":
						data = Converter.Data.Script.ParseFromFile(fileName);
						creationDate = (data as Converter.Data.Script).CreationDate;
						docType = DocTypeEnum.ChangeData;
						break;
					case ".mreqe":
						data = PermissionOnEmptyRequest.ParseFromFile(fileName);
						creationDate = (data as PermissionOnEmptyRequest).CreationDate;
						docType = DocTypeEnum.PermissionOnEmptyRequest;
						break;
					case ".mrespe":
						data = PermissionOnEmptyResponse.ParseFromFile(fileName);
						creationDate = (data as PermissionOnEmptyResponse).CreationDate;
						docType = DocTypeEnum.PermissionOnEmptyResponse;
						break;
					// A data pack has no parsed Data; its date is the archive's creation time in
					// the file system, and its sender comes from the header inside it.
					case ".dpzip": // извлечение даты из файла
						data = null;
						creationDate = new FileInfo(fileName).CreationTime;
						docType = DocTypeEnum.DataPack;

						string tempFolder = null;
						try
						{
							// A fresh GUID-named folder under the system temp path keeps repeated
							// or concurrent unpacks from sharing files.
							tempFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString());
							if (Directory.Exists(tempFolder)) Directory.Delete(tempFolder, true);
							Directory.CreateDirectory(tempFolder);
							Zip.Zip.Unzip(fileName, tempFolder);
							var filesHeader = Path.Combine(tempFolder, "files.xml");
							// files.xml is read from the root of the unpacked archive. The sender
							// stays null unless the root element has a FilesToCopy child carrying
							// a SenderName attribute.
							var doc = XElement.Parse(Converter.Utils.ReadFile(filesHeader));
							if (doc.Element("FilesToCopy") != null)
							{
								if (doc.Element("FilesToCopy").Attribute("SenderName") != null) senderText = doc.Element("FilesToCopy").Attribute("SenderName").Value;
							}

						}
						catch
						{
							// Failures to unzip or to parse the header reach the caller unchanged.
							throw;
						}
						finally
						{
							// Cleanup runs on success and failure alike. A failed delete is
							// ignored, so it cannot replace the parse result or the original
							// exception.
							try
							{
								if (Directory.Exists(tempFolder)) Directory.Delete(tempFolder, true);
							}
							catch
							{
							}
						}

						break;
				}

				// The sender comes from the parsed document's NameFrom when there is data, and
				// from the archive header otherwise.
				CommonWrapper baseWrapper = new CommonWrapper(data)
				                            	{
				                            		DocType = docType,
				                            		DocTypeText = dictionaryDocType[docType],
				                            		FullFileName = fileName,
				                            		CreationDate = creationDate,
				                            		SenderText = data != null ? data.NameFrom : senderText,
				                            		TotalProgressValue = 1,
				                            		CurrProgressValue = 0
				                            	};

				// The check outcome is applied after construction, so a report or template with a
				// valid checksum ends up Unchcked with no warning or error.
				baseWrapper.WarningText = warningText;
				baseWrapper.ErrorText = errorText;
				baseWrapper.CheckReportResult = checkReportResult;

				return baseWrapper;
			}
		}

	}
}

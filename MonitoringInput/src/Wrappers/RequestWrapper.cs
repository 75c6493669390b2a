/*
 * Presents a password request or response file as a bindable row: its path, whether it is a
 * request, its direction relative to the configured user and whether it has been executed.
 * ParseFromFile chooses the parser by extension and derives the direction through CheckIncoming.
 * DocType, Direction and ExecuteStatusText are computed from the flags and refreshed by their
 * setters.
 */
using System;
using System.Linq;
using Converter;
using Converter.Data;
using System.Windows;
using MonitoringInput;
using System.Windows.Controls;
using System.IO;
using Shared.Base;

namespace MonitoringInput.Wrappers
{
	/// <summary>
	/// Responses are stored in the same PwdRequest-typed Data, and IsRequest set to false tells
	/// them apart.
	/// </summary>
	public class RequestWrapper : BaseWrapper<PwdRequest>
	{
		public RequestWrapper(PwdRequest data) : base(data)
		{

		}

		private string _fileName;
		public string FileName
		{
			get { return _fileName; }
			set
			{
				_fileName = value;
				RaisePropertyChanged("FileName");
			}
		}

		private bool _isRequest;
		public bool IsRequest
		{
			get { return _isRequest; }
			set
			{
				_isRequest = value;
				RaisePropertyChanged("IsRequest", "DocType");
			}
		}

		/// <summary>
		/// Request text when IsRequest is true, response text otherwise.
		/// </summary>
		public string DocType { get { return IsRequest ? "Запрос" : "Ответ"; } }

		private bool? _isIncoming;
		public bool? IsIncoming
		{
			get { return _isIncoming; }
			set
			{
				_isIncoming = value;
				RaisePropertyChanged("IsIncoming", "Direction");
			}
		}

		/// <summary>
		/// Three states: null gives the undetermined text, true gives incoming and false gives
		/// outgoing.
		/// </summary>
		public string Direction
		{
			get
			{
				if (!IsIncoming.HasValue) return "Не определен";
				return IsIncoming.Value ? "Входящий" : "Исходящий";
			}
		}

		private bool _isExecuted;
		public bool IsExecuted
		{
			get { return _isExecuted; }
			set
			{
				_isExecuted = value;
				RaisePropertyChanged("IsExecuted", "ExecuteStatusText");
			}
		}

		public string ExecuteStatusText { get { return IsExecuted ? "Обработан" : "Не обработан"; } }

		/// <summary>
		/// Copies the data through its Clone, cast back to PwdRequest, and sets the four flags via
		/// setters, so the derived texts are notified on the copy.
		/// </summary>
		public RequestWrapper Clone()
		{
			RequestWrapper rw = new RequestWrapper(Data.Clone() as PwdRequest)
			                    	{
			                    		FileName = FileName,
			                    		IsExecuted = IsExecuted,
			                    		IsIncoming = IsIncoming,
			                    		IsRequest = IsRequest
			                    	};
			return rw;
		}
// Create new wrapper from file name
		static private object __locker = new object();

		static public RequestWrapper ParseFromFile(string fileName)
		{
			// Serialised by this class's own static lock, which is separate from the one in
			// CommonWrapper.
			lock (__locker)
			{
				PwdRequest request = null;
				bool isRequest = false;
				// ".mreq" marks a request, while ".mres" loads a response and leaves isRequest
				// false; the comparison is case-sensitive.
				if (Path.GetExtension(fileName) == ".mreq")
				{
					request = PwdRequest.ParseFromFile(fileName);
					isRequest = true;
				}
				else if (Path.GetExtension(fileName) == ".mres")
				{
					request = PwdResponse.ParseFromFile(fileName);
				}
				RequestWrapper rw = new RequestWrapper(request)
				                    	{
				                    		FileName = fileName,
				                    		IsRequest = isRequest,
				                    		IsIncoming = CheckIncoming(request)
				                    	};
				return rw;
			}
		}

		/// <summary>
		/// Compares upper-cased string forms of IdTo and IdFrom against the configured user id. A
		/// message addressed to the user from someone else gives true, one sent by the user to
		/// someone else gives false, and one where both or neither id matches gives null.
		/// </summary>
		static public bool? CheckIncoming(PwdRequest data)
		{
			if (data.IdTo.ToString().ToUpper() == ConfigHelper.UserId.ToUpper())
			{
				if (data.IdFrom.ToString().ToUpper() != ConfigHelper.UserId.ToUpper()) return true;
			}
			else
			{
				if (data.IdFrom.ToString().ToUpper() == ConfigHelper.UserId.ToUpper()) return false;
			}
			return null;
		}
	}
}

/*
 * Holds one monitored member and the reporting state shown beside it: the latest report, a report
 * count, a monitor status, an error description, the members without reports and the local-storage
 * activity items. Each setter raises change notifications for itself and for the derived
 * HasReport, ErrorDescriptionShort and HasLocalStorageActivityItems values. Clone builds a copy
 * whose member data and collections are independent of the source.
 */
using Converter;
using Converter.Data;
using MonitoringInput.Distribute;
using System.Windows;
using MonitoringInput.DataClasses;
using MonitoringInput;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Shared.Base;

namespace MonitoringInput.Wrappers
{
	public class MemberWrapper : BaseWrapper<Member>
	{
		/// <summary>
		/// Set to an empty list by the constructor, so Clone can iterate it without a null check.
		/// Adding items to the list raises no notification; only replacing the whole list does.
		/// </summary>
		private List<MemberArg> _noReportMembers;
		public List<MemberArg> NoReportMembers
		{
			get { return _noReportMembers; }
			set
			{
				_noReportMembers = value;
				RaisePropertyChanged("NoReportMembers");
			}
		}
		public Report _lastReport;
		public Report LastReport
		{
			get { return _lastReport; }
			set
			{
				_lastReport = value;
				RaisePropertyChanged("LastReport", "HasReport");
			}
		}

		private int _reportCount;
		public int ReportCount
		{
			get { return _reportCount; }
			set
			{
				_reportCount = value;
				RaisePropertyChanged("ReportCount");
			}
		}

		/// <summary>
		/// True once LastReport holds a non-null report; refreshed by the LastReport setter.
		/// </summary>
		public bool HasReport
		{
			get { return LastReport != null; }
		}

		private MonitorStatusEnum _monitorStatus;
		public MonitorStatusEnum MonitorStatus
		{
			get { return _monitorStatus; }
			set
			{
				_monitorStatus = value;
				RaisePropertyChanged("MonitorStatus");
			}
		}

		private String _errorDescription;
		public String ErrorDescription
		{
			get { return _errorDescription; }
			set
			{
				_errorDescription = value;
				RaisePropertyChanged("ErrorDescription", "ErrorDescriptionShort");
			}
		}

		/// <summary>
		/// Null or empty passes through. Anything longer than 512 characters is cut to 512 plus an
		/// ellipsis, so 700 becomes 515, while exactly 512 is returned unchanged.
		/// </summary>
		public string ErrorDescriptionShort
		{
			get
			{
				if (string.IsNullOrEmpty(ErrorDescription)) return ErrorDescription;
				if (ErrorDescription.Length > 512) return string.Format("{0}...", ErrorDescription.Substring(0, 512));
				return ErrorDescription;
			}
		}

		private System.Collections.ObjectModel.ObservableCollection<Converter.Data.BaseItemData> _localStorageActivityItems;
		public System.Collections.ObjectModel.ObservableCollection<Converter.Data.BaseItemData> LocalStorageActivityItems
		{
			get { return _localStorageActivityItems; }
			set
			{
				_localStorageActivityItems = value;
				RaisePropertyChanged("LocalStorageActivityItems", "HasLocalStorageActivityItems");
			}
		}

		/// <summary>
		/// True for any non-null collection, including an empty one.
		/// </summary>
		public bool HasLocalStorageActivityItems
		{
			get { return LocalStorageActivityItems != null; }
		}

		private bool _isExistsNewReports;
		public bool IsExistsNewReports
		{
			get { return _isExistsNewReports; }
			set
			{
				_isExistsNewReports = value;
				RaisePropertyChanged("IsExistsNewReports");
			}
		}

		public MemberWrapper(Member data) : base(data)
		{
			NoReportMembers = new List<MemberArg>();
		}

		/// <summary>
		/// Member data is cloned through Clone(false), and NoReportMembers and activity items are
		/// copied item by item through their own Clone. LastReport, however, is assigned as the
		/// same object reference, so both wrappers share one Report.
		/// </summary>
		public MemberWrapper Clone()
		{
			MemberWrapper mw = new MemberWrapper(Data.Clone(false));
			foreach (MemberArg item in NoReportMembers) mw.NoReportMembers.Add(item.Clone());
			mw.LastReport = LastReport;
			mw.ReportCount = ReportCount;
			mw.MonitorStatus = MonitorStatus;
			mw.ErrorDescription = ErrorDescription;
			mw.IsExistsNewReports = IsExistsNewReports;
			// A null activity collection stays null in the copy, keeping
			// HasLocalStorageActivityItems equal on both wrappers.
			if (LocalStorageActivityItems != null)
			{
				mw.LocalStorageActivityItems = new ObservableCollection<BaseItemData>();
				foreach (BaseItemData item in LocalStorageActivityItems) mw.LocalStorageActivityItems.Add(item.Clone());
			}
			return mw;
		}
	}

}

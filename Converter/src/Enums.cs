namespace Converter
{
	// The names below are written to the exchange files and read back with Enum.Parse, and the
	// TransportEnum names go into the phone codes of Utils: keep each spelling as it is.

	/// <summary>
	/// Channel by which a request, a response or a ticket travelled.
	/// </summary>
	public enum TransportEnum { File, ByPhone, CSTU, Http, SystemMonitoring }

	/// <summary>
	/// The upper level's verdict on a received report.
	/// </summary>
	public enum ReportStatusEnum { Unknown, Accepted, Rejected, StructuralError, PeriodClosed, EarlyPeriod, NotExistPeriod, InWork, IncorrectFormat, Warning }

	/// <summary>
	/// Kind of acknowledgement ticket.
	/// </summary>
	public enum TicketTypeEnum
	{
		NotifyDataReceivedWithError,
		NotifyDataReceivedWithSuccess,
		NotifyError,
		NotifySuccess,
		ClosePeriod,
		Deliver,
		ExportReport,
		TemplateDelivered
	}

	/// <summary>
	/// Kind of item a ticket carries in its SourceData.
	/// </summary>
	public enum SourceDataTypeEnum { None, Template, Report, UnKnown }
}

using LanraVel.Common.Model.Enums;
using System;

namespace LanraVel.Common.Model.Messaging
{
	public class ObsAdmReportStatus
	{
		/// <summary>
		/// UI : update item in list
		/// </summary>
		public Guid ReportId { get; set; }

		/// <summary>
		/// New queue state of the report named by ReportId.
		/// </summary>
		public ReportQueueStatus Status { get; set; }
	}
}

/*
 * Records one workflow status change: previous and new status, user and time.
 */
using System;

namespace LanraVel.Common.Model.Workflow
{
    [Obsolete("<v2.16.0 Use WorkflowStatusHistoryModel instead")]
    public class WorkflowHistoryItemModel
    {
        public WorkflowStatusModel PreviousStatus { get; set; }

        public WorkflowStatusModel NewStatus { get; set; }

        public Guid UserId { get; set; }

        public string UserMail { get; set; }

        [Obsolete]
        public DateTime TimeStamp
        {
            // Get yields only the calendar date of TimeStampOffset with the time zeroed; set takes
            // the offset from the DateTime's Kind.
            get { return TimeStampOffset.Date; }
            set { TimeStampOffset = new DateTimeOffset(value); }
        }

        public DateTimeOffset TimeStampOffset { get; set; }
    }
}

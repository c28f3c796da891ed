/*
 * Records that a status, by id, was set by a user at a given time.
 */
using System;

namespace LanraVel.Common.Model.Workflow
{
    public class WorkflowStatusHistoryModel
    {
        public Guid Id { get; set; }
         
        public Guid StatusId { get; set; }
         
        public string ChangeUser { get; set; }

        public DateTimeOffset TimeStampOffset { get; set; }
    }
}

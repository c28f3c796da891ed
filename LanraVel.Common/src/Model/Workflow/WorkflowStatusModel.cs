/*
 * Describes one workflow status: code, localized name, position in Order and whether it ends the
 * workflow.
 */
using System;
using LanraVel.Common.Model.Common;

namespace LanraVel.Common.Model.Workflow
{
	public class WorkflowStatusModel
	{
		public Guid Id { get; set; }

		public string StatusCode { get; set; }
		
		public LocalizedItems StatusName { get; set; } = new LocalizedItems();

		public int Order { get; set; }
		
		public bool IsEndStatus { get; set; }
	}
}

/*
 * Wraps a list of workflow statuses; GetById uses Single, so it throws when no status, or more
 * than one, has the id.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace LanraVel.Common.Model.Workflow
{
	public class WorkflowModel
	{
		public List<WorkflowStatusModel> Items { get; set; }

		public WorkflowModel(List<WorkflowStatusModel> items)
		{
			Items = items;
		}

		public WorkflowStatusModel GetById(Guid statusId)
		{
			return Items.Single(i => i.Id == statusId);
		}
	}
}

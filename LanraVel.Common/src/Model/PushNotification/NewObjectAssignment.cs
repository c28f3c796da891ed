/*
 * Pairs an object id with a form id; the constructor takes the object id first.
 */
using System;

namespace LanraVel.Common.Model.PushNotification
{
	public class NewObjectAssignment
	{
		public Guid FormId { get; set; }

		public Guid ObjectId { get; set; }

		public NewObjectAssignment(Guid objectId, Guid formId)
		{
			ObjectId = objectId;
			FormId = formId;
		}
	}
}

/*
 * Describes a MandantModel by name, short name, description, default recipients and whether
 * SignalR is enabled.
 */
using LanraVel.Common.Framework.Model;

namespace LanraVel.Common.Model.User
{
	public class MandantModel : BaseModel
	{
		public string Name { get; set; }

		public string ShortName { get; set; }

		public string Description { get; set; }

		public string DefaultRecipients { get; set; }

		public bool IsSignalrEnabled { get; set; }
	}
}

/*
 * Names a user group by a code and a display name.
 */
using LanraVel.Common.Framework.Model;

namespace LanraVel.Common.Model.User
{
	public class UserGroupModel : BaseModel
	{
		public string Code { get; set; }

		public string Name { get; set; }
	}
}

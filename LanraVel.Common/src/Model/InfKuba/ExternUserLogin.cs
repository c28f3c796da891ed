/*
 * Carries a user name and password pair as two plain string properties.
 */
namespace LanraVel.Common.Model.InfKuba
{
	public class ExternUserLogin
	{
		public string IkUser { get; set; }
		
		public string IkPassword { get; set; }
	}
}

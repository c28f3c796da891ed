/*
 * Holds a product name and a password as two settable strings.
 */
namespace LanraVel.Common.Model.InfKuba
{
	public class LoginModel
	{
		public string ProductName { get; set; }

		public string Password { get; set; }
	}
}

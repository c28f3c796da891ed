namespace LanraVel.Common.Model.Messaging
{
	/// <summary>
	/// Property names are lowercase and serialize as written unless a naming policy changes them.
	/// </summary>
	public class ObsAdmNotification
	{
		/// <summary>
		/// Event title, like "Package recovered!"
		/// </summary>
		public string title { get; set; }

		/// <summary>
		/// Event description text: all the informations, like reports, imports...
		/// </summary>
		public string message { get; set; }

		/// <summary>
		/// Event identifier: "warning", "success", or other
		/// </summary>
		public string type { get; set; }
	}
}

/*
 * Endpoint settings for one environment: a name plus the mobile API and messaging base URLs.
 */
namespace LanraVel.Common.Model.Common
{
    public class EnvironmentModel
    {
        public string EnvironmentName { get; set; }
        // Mobile API
        public string MobileUrl { get; set; }
        // Web Hub
        public string MessagingUrl { get; set; }

        public EnvironmentModel()
        {}

        public EnvironmentModel(string environmentName, string baseUrl)
        {
            EnvironmentName = environmentName;
            // Appends fixed paths, so base "B" gives "B/LanraVel.Server.WebApi.Mobile"; a trailing
            // slash on baseUrl produces a double slash.
            MobileUrl = baseUrl + "/LanraVel.Server.WebApi.Mobile";
            MessagingUrl = baseUrl + "/LanraVel.Server.Messaging";
        }

        /// <summary>
        /// The messaging URL comes before the mobile URL here, the reverse of the property order.
        /// </summary>
        public EnvironmentModel(string environmentName, string messagingUrl, string mobileUrl)
        {
            EnvironmentName = environmentName;
            MessagingUrl = messagingUrl;
            MobileUrl = mobileUrl;
        }
    }
}

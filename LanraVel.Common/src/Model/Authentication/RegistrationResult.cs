/*
 * Server answer to a registration: the updated device, the activation code status, a
 * refused-mail-change flag, a token and lists of newly added mandants and groups.
 */
using LanraVel.Common.Model.Common;
using LanraVel.Common.Model.User;
using System.Collections.Generic;

namespace LanraVel.Common.Model.Authentication
{
    public class RegistrationResult
    {
        public DeviceModel UpdatedDevice { get; set; }

        public ActivationCodeStatus ActivationCodeStatus { get; set; }
        public bool MailChangeRefused { get; set; }
        public TokenResponse Token { get; set; }
        public List<string> NewMandants { get; set; } = new List<string>();
        public List<string> NewGroups { get; set; } = new List<string>();
    }

    /// <summary>
    /// Aliases share values, so Invalid equals Denied, NotifiedUserMail equals ApprovalInProgress
    /// and Valid equals Approved; ToString may print either name.
    /// </summary>
    public enum ActivationCodeStatus
    {
        NotDefined,
        Denied,
        Invalid = Denied,
        ApprovalInProgress,
        // a validation code was sent to the user's mail
        NotifiedUserMail = ApprovalInProgress,
        Approved,
        Valid = Approved,
        // the code was accepted before
        Used
    }
}

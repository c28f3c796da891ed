/*
 * Gathers what a registration submits: email, company name, phone, a free user message, an
 * activation code, device details and an optional install id.
 */
using System;

namespace LanraVel.Common.Model.User
{
    [Obsolete("Use RegistrationRequest")]
    public class RegistrationInfo
    {
        public Guid? AppCenterInstallId { get; set; }

        public string Email { get; set; }

        public string CompagnyName { get; set; }

        public string PhoneNumber { get; set; }

        public string UserMessage { get; set; }

        public string ActivationCode { get; set; }

        public DeviceInfo DeviceInfo { get; set; }
    }
}

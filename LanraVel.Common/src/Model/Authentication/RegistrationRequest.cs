/*
 * Registration data sent for a device. IsValid requires device info with a non-blank device uid
 * and a mail address matching a simple pattern.
 */
using LanraVel.Common.Model.User;
using System;
using System.Text.RegularExpressions;

namespace LanraVel.Common.Model.Authentication
{
    public class RegistrationRequest
    {
        public string Name { get; set; }
        public string Mail { get; set; }
        public string PhoneNumber { get; set; }
        public string UserMessage { get; set; }
        public string ActivationCode { get; set; }
        public string CultureName { get; set; }
        /// <summary>
        /// Returns the text before the first hyphen, so "de-CH" gives "de"; text without a hyphen
        /// is returned whole, and null gives null.
        /// </summary>
        public string TwoLettersLanguageCd => CultureName?.Split('-')[0];
        public DeviceInfo DeviceInfo { get; set; }
        public Guid? AppCenterInstallId { get; set; }

        public bool IsValid()
        {
            if (DeviceInfo == null)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(DeviceInfo?.DeviceUid))
            {
                return false;
            }

            if (string.IsNullOrEmpty(Mail) || !IsValidMail(Mail))
            {
                return false;
            }

            return true;
        }

        public static bool IsValidMail(string mail)
        {
            var regex = new Regex(@"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$");
            return regex.IsMatch(mail);
        }
    }
}

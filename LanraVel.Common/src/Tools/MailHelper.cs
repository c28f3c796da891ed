using System;
using System.Net.Mail;
using System.Text.RegularExpressions;

namespace LanraVel.Common.Tools
{
    /// <summary>
    /// Class MailHelper.
    /// </summary>
    public static class MailHelper
    {
        private const string UNIT_MAIL_DOMAIN = "@maker.example";
        private const string ZALVERO_MAIL_DOMAIN = "@partner.example";

        /// <summary>
        /// Determines whether the specified mail is unit mail.
        /// </summary>
        /// <param name="address">The mail.</param>
        /// <returns><c>true</c> if the specified mail is unit mail; otherwise, <c>false</c>.</returns>
        public static bool IsUnitMail(MailAddress address)
        {
            // Compares the bare address, so any display name is ignored.
            return IsUnitMail(address.Address);
        }


        /// <summary>
        /// Determines whether the specified mail is unit mail.
        /// </summary>
        /// <param name="address">The mail.</param>
        /// <returns><c>true</c> if the specified mail is unit mail; otherwise, <c>false</c>.</returns>
        public static bool IsUnitMail(string? address)
        {
            var mail = address?.ToLower();

            return !string.IsNullOrEmpty(mail) && (mail.EndsWith(UNIT_MAIL_DOMAIN) || mail.EndsWith(ZALVERO_MAIL_DOMAIN));
        }


        public static bool IsValidMail(string mail)
        {
            // A dot in the domain part is required. Other characters such as "+" are allowed only
            // between word characters.
            var myReg = new Regex(@"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$");

            // A null mail makes IsMatch throw.
            return myReg.IsMatch(mail);
        }
    }
}

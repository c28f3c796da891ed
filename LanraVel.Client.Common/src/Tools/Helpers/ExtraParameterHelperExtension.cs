/*
 * Reads one named entry from a comma-separated "name=value" string and turns its dash-separated
 * integers into a Xamarin.Forms Thickness. It returns null when the string is empty or no entry
 * starts with the name.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace LanraVel.Client.Common.Tools.Helpers
{
    public static class ExtraParameterHelperExtension
    {
        /// <summary>
        /// Parameters is comma seperated.
        /// Get thicknesValue = 
        /// I.e. parameters = "foo=bar,Thickness=10-16-34-220"
        /// parameters.GetParameterThicknessValue("Thickness"); 
        /// Result is new Thickness(10, 16, 34, 220);
        /// 
        /// Thickness can also have 1 param or 2 param:
        /// "Thickness=5" = new Thickness(5)
        /// "Thickness=5-2" = new Thickness(5, 2)
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="parameterName"></param>
        public static Thickness? GetParameterThicknessValue(this string parameters, string parameterName)
        {
            if (string.IsNullOrEmpty(parameters)) return null;

            // Example: "foo=bar,Thickness=10-16-34-220" splits into two entries, and the second is
            // picked; if the name appears twice, the first entry wins.
            var thicknessParameter = parameters.Split(',').FirstOrDefault(p => p.StartsWith(parameterName + "="));

            if (thicknessParameter == null) return null;

            var result = thicknessParameter.Replace(parameterName + "=", "");
            // Because '-' separates the parts, a negative value cannot be written; "10-16-34-220"
            // gives four parts.
            var resultSplit = result.Split('-');

            if (resultSplit.Length == 1)
            {
                // int.Parse throws FormatException on any part that is not an integer, such as
                // "5.5" or an empty part from "5-".
                return new Thickness(int.Parse(resultSplit[0]));
            }
            if (resultSplit.Length == 2)
            {
                return new Thickness(int.Parse(resultSplit[0]), int.Parse(resultSplit[1]));
            }
            if (resultSplit.Length == 4)
            {
                return new Thickness(int.Parse(resultSplit[0]), int.Parse(resultSplit[1]), int.Parse(resultSplit[2]), int.Parse(resultSplit[3]));
            }

            // Reached with three parts, or with five or more.
            throw new ArgumentException("Incorrect Thickness value: " + result + " for " + parameterName);
        }
    }
}

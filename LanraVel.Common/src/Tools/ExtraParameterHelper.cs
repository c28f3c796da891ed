using System;
using System.Collections.Generic;
using System.Linq;

namespace LanraVel.Common.Tools
{
    /// <summary>
    /// Reads settings from comma-separated "name=value" strings, for example
    /// "height=200,expanded=true".
    /// </summary>
    public static class ExtraParameterHelper
    {
        /// <summary>
        /// Check if the string contains the parameter
        /// </summary>
        /// <param name="inputString">The input string that contains all the parameters and it's values</param>
        /// <param name="extraParameter">The name of the parameter that we are trying to find</param>
        /// <returns></returns>
        public static bool HasExtraParameter(string inputString, string extraParameter)
        {
            if (string.IsNullOrEmpty(inputString)) return false;

            // This is a plain substring test, so searching for "id" also matches "formid=5".
            return inputString.Contains(extraParameter + "=");
        }

        /// <summary>
        /// Get the value of a specified parameter
        /// </summary>
        /// <param name="parameters">The string that contains all the parameters and it's values</param>
        /// <param name="parameterName">The name of the parameter that we are trying to find</param>
        /// <returns>The value of the specified parameter</returns>
        public static string GetParameterStringValue(this string parameters, string parameterName)
        {
            if (string.IsNullOrEmpty(parameters)) return null;

            // Entries are trimmed before matching, so " id=5" is found. The first matching entry
            // wins when a name repeats.
            var param = parameters.Split(',').FirstOrDefault(p => p.Trim().StartsWith(parameterName + "="))?.Trim();

            if (string.IsNullOrEmpty(param)) return null;

            // Removes every occurrence of "name=", not only the prefix. Values that contain commas
            // are cut at the first comma.
            return param.Replace(parameterName + "=", "");
        }
        public static Guid? GetParameterGuidValue(string parameters, string parameterName)
        {
            var guidString = GetParameterStringValue(parameters, parameterName);

            if (string.IsNullOrEmpty(guidString)) return null;

            // A non-empty value that is not a valid GUID throws instead of returning null.
            return new Guid(guidString);
        }

        /// <summary>
        /// Extract the GUID inside a string
        /// </summary>
        /// <param name="inputString">The string used to parse the GUID IDs</param>
        /// <returns>The list of extracted the GUID IDs</returns>
        public static List<Guid> ExtractIds(string inputString)
        {
            // Collects GUIDs written as "{36 chars}". Index points at the opening brace and
            // index+37 at the closing one.
            var tmp = new List<Guid>();

            Guid guid = System.Guid.Empty;



            int index = 0;
            // The strict "<" needs at least one character after the closing brace, so a GUID that
            // ends the string is not found.
            while (index + 37 < inputString.Length)
            {
                if (inputString[index + 37] == '}' && System.Guid.TryParse(inputString.Substring(index + 1, 36), out guid))
                {
                    tmp.Add(guid);
                    // Skips past the matched GUID so its characters are not scanned again.
                    index += 37;
                }
                else
                {
                    index += 1;
                }
            }
            return tmp;
        }

        /// <summary>
        /// Gets the height of an element that is 
        /// </summary>
        /// <param name="parameters">The string that contains the height value</param>
        /// <returns>The height of the element used to adjust it's height in the UI</returns>
        public static int? GetHeight(this string parameters)
        {
            if (string.IsNullOrEmpty(parameters)) return null;

            // This lookup does not trim entries, unlike GetParameterStringValue, so " height=5" is
            // not found.
            string heightString = parameters.Split(',').FirstOrDefault(p => p.StartsWith("height="));

            if (heightString == null) return null;

            // A non-integer value throws.
            var v = int.Parse(heightString.Replace("height=", ""));

            return v;
        }

        public static bool? IsExpanded(string parameters)
        {
            if (string.IsNullOrEmpty(parameters)) return null;

            string expandString = parameters.Split(',').FirstOrDefault(p => p.StartsWith("expanded="));

            // A missing key gives false here, while an empty parameter string gives null.
            if (expandString == null) return false;

            var v = bool.Parse(expandString.Replace("expanded=", ""));

            return v;
        }

        /// <summary>
        /// Any parse failure gives null instead of throwing. Contrast GetParameterIntValue, which
        /// throws on bad input.
        /// </summary>
        public static bool? GetParameterBoolValue(this string parameters, string parameterName)
        {
            try
            {
                if (string.IsNullOrEmpty(parameters)) return null;

                string expandString = parameters.Split(',').FirstOrDefault(p => p.StartsWith($"{parameterName}="));

                if (expandString == null) return null;

                var v = bool.Parse(expandString.Replace($"{parameterName}=", ""));

                return v;
            }
            catch
            {
                return null;
            }
        }

        public static int? GetParameterIntValue(this string parameters, string parameterName)
        {
            if (string.IsNullOrEmpty(parameters)) return null;

            string expandString = parameters.Split(',').FirstOrDefault(p => p.StartsWith($"{parameterName}="));

            if (expandString == null) return null;

            var v = int.Parse(expandString.Replace($"{parameterName}=", ""));

            return v;
        }
    }
}

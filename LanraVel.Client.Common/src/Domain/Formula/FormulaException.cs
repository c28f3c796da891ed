/*
 * An exception that keeps a formatted text in ErrorMessage, naming the calling member that
 * CallerMemberName supplies, plus an optional message and the parameter values; the text is not
 * passed to the base constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace LanraVel.Client.Common.Domain.Formula
{
    public class FormulaException : Exception
    {
        public string ErrorMessage { get; private set; }

        public FormulaException(IEnumerable<object> parameters, [CallerMemberName] string callerMethod = null)
        {
            // Parameters are joined with no separator and nulls add nothing, so 1, null and "a"
            // give "1a".
            ErrorMessage = $"### {callerMethod} failed\n\nparams {parameters.Aggregate(string.Empty, (current, param) => current + (param == null ? string.Empty : param.ToString()))} ###";
        }

        public FormulaException(string message, [CallerMemberName] string callerMethod = null)
        {
            ErrorMessage = $"### {callerMethod} failed with: {message} ###";
        }

        public FormulaException(string message, IEnumerable<object> parameters, [CallerMemberName] string callerMethod = null)
        {
            // A null parameter sequence gives an empty Params section, because of the
            // null-conditional call.
            ErrorMessage = $"### {callerMethod} failed with: {message} \n\nParams: {parameters?.Aggregate(string.Empty, (current, param) => current + (param == null ? string.Empty : param.ToString()))} ###";
        }
    }
}

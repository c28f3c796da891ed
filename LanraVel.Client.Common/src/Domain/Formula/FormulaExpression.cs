/*
 * Parses a formula string stored on a form field into a function kind and a tree of typed
 * arguments, then evaluates that tree asynchronously against the object the field belongs to. The
 * constructor fills numbered placeholders from the field's formula values, finds the leading
 * function name and splits the parenthesised argument list into constants, field references and
 * nested FormulaExpression instances that share the same source field. Evaluate works through the
 * arguments in order, evaluating nested formulas first and turning their results back into
 * arguments. It then checks the argument count and types the selected function expects and either
 * computes the result inline or awaits a FormulaHelper call. Dispose clears the shared state, so
 * an instance cannot be used after it.
 */
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition.List;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unit.Common.Tools;
using Xamarin.Forms.Internals;

namespace LanraVel.Client.Common.Domain.Formula
{
    /// <summary>
    /// Parse and execute a formula expression
    /// </summary>
    public class FormulaExpression : IDisposable
    {
        /// <summary>
        /// Falls back to "de" when the caller passes null. It is used to resolve field names in
        /// error texts, is handed to the list and string helpers, and is passed on to every nested
        /// expression built from this one.
        /// </summary>
        private readonly string _languageCode;

        /// <summary>
        /// Holds the formula after placeholder substitution. It is set once in the constructor and
        /// only read afterwards, by FillArguments and ToString.
        /// </summary>
        private readonly string _expression;

        /// <summary>
        /// Parse-time arguments in source order, filled once by FillArguments. Nested formulas sit
        /// here unevaluated, as Formula arguments, and are evaluated again on every Evaluate call.
        /// </summary>
        public List<FormulaArgument> Arguments { get; private set; } = new List<FormulaArgument>();

        /// <summary>
        /// Rebuilt from Arguments at the start of every Evaluate call. Nested formulas are replaced
        /// by their converted results, while field and constant entries are the same instances that
        /// Arguments holds.
        /// </summary>
        public List<FormulaArgument> EvaluateArguments { get; private set; } = new List<FormulaArgument>();

        /// <summary>
        /// The field that owns the formula. Nested expressions get the same field, error texts read
        /// its definition, and FillArguments writes ErrorMessage on it before throwing a
        /// parentheses error.
        /// </summary>
        public SelvedexObjectFieldModel SourceField { get; private set; }

        /// <summary>
        /// Read through SourceField on every access, so it throws NullReferenceException once
        /// Dispose has set SourceField to null. Guid arguments are resolved to standard fields
        /// through this object.
        /// </summary>
        private SelvedexObjectModel AttachedObject => SourceField.SelvedexObject;

        /// <summary>
        /// Set once in the constructor from the leading function name. It selects the branch taken
        /// in Evaluate and the answer of IsPostFormRenderingFormula.
        /// </summary>
        public LanraVel.Common.Model.Enums.FormulaFunctions Function { get; private set; }

        /// <summary>
        /// Picks either the visibility definition and values or the main definition and values of
        /// the field, never a mix. For example, with isVisibilityFormula true the pair
        /// VisibilityFormulaDefinition and VisibilityFormulaValues goes to the private constructor.
        /// </summary>
        public FormulaExpression(SelvedexObjectFieldModel fieldModel, string languageCode, bool isVisibilityFormula = false) : this(fieldModel, isVisibilityFormula ? fieldModel.FormFieldDefinition.VisibilityFormulaDefinition : fieldModel.FormFieldDefinition.FormulaDefinition,
            isVisibilityFormula ? fieldModel.FormFieldDefinition.VisibilityFormulaValues : fieldModel.FormFieldDefinition.FormulaValues, languageCode)
        {
        }

        /// <summary>
        /// Also used for nested arguments, which pass an empty values string so their text is taken
        /// as it is and no placeholders are filled a second time.
        /// </summary>
        private FormulaExpression(SelvedexObjectFieldModel fieldModel, string formulaExpression, string formulaValues, string languageCode)
        {
            // Set before the null check below so the error text can resolve the field name in a
            // language.
            _languageCode = languageCode ?? "de";
            SourceField = fieldModel;

            // Only null is rejected here. An empty string passes, finds no function name in
            // GetFunctionType and fails as an unknown function inside the try block.
            if (formulaExpression == null)
            {
                throw new FormulaException($"Formula cannot be empty (server field id: {SourceField.FormFieldDefinition.Id} - {SourceField.FormFieldDefinition.GetName(_languageCode)})", ".ctor");
            }

            try
            {
                try
                {
                    // Placeholders are filled from the values split on ';'. For example,
                    // "ADD({0};{1})" with values "a;b" becomes "ADD(a;b)". With null or empty
                    // values the expression is used unchanged.
                    _expression = formulaValues == null || formulaValues == ""
                        ? formulaExpression
                        : string.Format(formulaExpression, formulaValues.Split(';'));
                }
                catch (Exception)
                {
                    // string.Format throws, for example, when the expression refers to {2} but the
                    // values yield only two items. The short message is extended with field and
                    // expression details by the outer catch.
                    throw new FormulaException("FormulaExpression constructor failed: ", ".ctor");
                }

                //if there is still placeholders in expression string - there is probably a mistake in formula or part of formula is missing
                if (_expression.Contains("{") || _expression.Contains("}"))
                {
                    // This also catches braces that arrive through the values, since a value
                    // containing "{" or "}" is copied into the expression by string.Format.
                    throw new FormulaException("Missing formula values: ", ".ctor");
                }

                // Check that the expression works
                Function = GetFunctionType(_expression);

                // GetFunctionType reports a missing function name with 0.
                if (Function == 0)
                {
                    // This plain Exception is caught by the outer catch and rethrown as a
                    // FormulaException, so callers of the constructor see only FormulaException.
                    throw new Exception("Unknown function in expression: ");
                }

                //Fill arguments
                FillArguments();
            }
            catch (Exception ex)
            {
                // A FormulaException contributes its ErrorMessage and any other exception its
                // Message, so the wrapped text never nests exception types.
                string message = ex is FormulaException formulaException ? formulaException.ErrorMessage : ex.Message;
                // The context shows the raw definition and raw values rather than the substituted
                // expression, which helps to find placeholder mismatches.
                throw new FormulaException(message + "\n " + $"Field: {SourceField.FormFieldDefinition.DefaultOrder} ({SourceField.FormFieldDefinitionId})\n"
                                           + "Expression: " + formulaExpression + " \nValues: " + formulaValues, ".ctor");
            }
        }

        //Find if there is any known function type in our expression string. If so : we return its results
        private LanraVel.Common.Model.Enums.FormulaFunctions GetFunctionType(string expression)
        {
            // Enum members are tried in declaration order and the first match wins. The name must
            // equal the whole text or be followed directly by "(", so a shorter name never matches
            // a longer one as a prefix.
            foreach (var type in Enum.GetValues(typeof(LanraVel.Common.Model.Enums.FormulaFunctions)))
            {
                string typeStr = type.ToString();
                // For example, "EQUALS_LIST_VALUE(a;1;b)" does not match EQUALS, because it does
                // not start with "EQUALS(". A bare "GET_DATETIME" matches by equality.
                if (expression == typeStr || expression.StartsWith(typeStr + "("))
                {
                    return (LanraVel.Common.Model.Enums.FormulaFunctions)type;
                }
            }

            // Callers treat 0 as "no known function". The constructor turns it into an error, and
            // ConvertStringToArgument and ConvertFormulaResultAsArgument use it to tell plain
            // strings from formulas.
            return 0;
        }

        /// <summary>
        /// Converts the formula expression arguments to FormulaArguments
        /// </summary>
        private void FillArguments()
        {
            // Clears earlier results so that a second call cannot append duplicate arguments.
            Arguments.Clear();

            // A name with no parentheses, such as "GET_DATETIME", has no argument list, so
            // Arguments stays empty.
            if (_expression.IndexOf('(') == -1 && _expression.IndexOf(')') == -1)
            {
                return;
            }

            // Get the Expression inside the parentheses
            var argumentsString = _expression.Substring(_expression.IndexOf('('));

            // Collects the raw argument texts before they are converted, so a conversion failure
            // cannot leave Arguments partly filled from this pass.
            var tmpArguments = new List<string>();

            // Check that there is indeed parentheses
            if (argumentsString.StartsWith("(") && argumentsString.EndsWith(")"))
            {
                // Check that there are the same number of opening parentheses than closing ones
                int nbParenthesis = 0;
                // Counts the net balance of parentheses over the characters of the argument text,
                // using the ForEach extension from Xamarin.Forms.Internals. For example, "(1;(2)"
                // leaves 1 and is rejected below.
                argumentsString.ForEach((character) =>
                {
                    if (character == '(')
                    {
                        nbParenthesis++;
                    }
                    else
                    {
                        if (character == ')')
                        {
                            nbParenthesis--;
                        }
                    }
                });


                // Return an exception if the number of opening/closing parentheses is not the same
                if (nbParenthesis != 0)
                {
                    // The message is stored on the field before throwing so it stays readable
                    // there. It is built from the field's main formula definition and values.
                    SourceField.ErrorMessage =
                                 "Formula definition error : formula must have the same number of opening and closing parentheses \n" +
                                 SourceField.FormFieldDefinition.GetName(_languageCode)
                                + " - " + SourceField.FormFieldDefinition.DefaultOrder + " "
                                 + $"- {SourceField.FormFieldDefinitionId} \n"
                                 + SourceField.FormFieldDefinition.FormulaDefinition + " \n"
                                 + SourceField.FormFieldDefinition.FormulaValues;
                    // Inside the constructor this is caught and rewrapped with field and
                    // expression details.
                    throw new FormulaException(SourceField.ErrorMessage, nameof(FillArguments));
                }

                // Remove parentheses
                argumentsString =
                    argumentsString.Substring(1, argumentsString.Length - 2);

                // Loop on expression
                while (argumentsString.Length > 0)
                {
                    //there is no more separator => the remaining is one single argument
                    if (argumentsString.IndexOf(';') == -1)
                    {
                        // No ';' is left, so the whole rest is one argument, nested parentheses
                        // included, and clearing the text ends the loop.
                        tmpArguments.Add(argumentsString);
                        argumentsString = "";
                    }
                    // the next ';' comes before any parenthesis => the next argument ends there
                    else if (argumentsString.IndexOf(';') <
                             argumentsString.IndexOf('(') && argumentsString.IndexOf(';') <
                             argumentsString.IndexOf(')'))
                    {
                        // The next ';' comes before both the next '(' and the next ')', so the
                        // text up to it is a plain argument. Trace with "1;MUL(2;3);4": ';' at 1,
                        // '(' at 5, ')' at 9, so "1" is added and "MUL(2;3);4" remains.
                        tmpArguments.Add(argumentsString.Substring(0, argumentsString.IndexOf(';')));
                        argumentsString = argumentsString.Substring(argumentsString.IndexOf(';') + 1);
                    }
                    // there is no function inside the rest of the argumentString, but there is still arguments to retrieve
                    else if (argumentsString.IndexOf('(') == -1)
                    {
                        // No '(' is left, so the rest is split on every ';'. For example, "a;b;c"
                        // adds "a", "b" and "c", and the text shrinks to "b;c", "c" and then "".
                        var splitArguments = argumentsString.Split(';');
                        foreach (var splitArgument in splitArguments)
                        {
                            tmpArguments.Add(splitArgument);
                            argumentsString = argumentsString.IndexOf(';') == -1
                                ? ""
                                : argumentsString.Substring(argumentsString.IndexOf(';') + 1);
                        }
                    }

                    else
                    {
                        // Nested function: before keeps the name and its '(' and the scan below
                        // starts just after that '('. Continuing "MUL(2;3);4": before is "MUL("
                        // and the text becomes "2;3);4".
                        string before = argumentsString.Substring(0, argumentsString.IndexOf('(') + 1);
                        argumentsString = argumentsString.Substring(argumentsString.IndexOf('(') + 1); // means we are inside a function => we set before to the '(' character
                        int nbparenthesis = 0; // we count the number of ( and ending with the corresponding )
                        int i = 0;
                        do
                        {
                            // Reads one character per pass. Depth starts at 0 just inside the
                            // function, so the ')' that closes it is the first to bring the count
                            // to -1.
                            string str = argumentsString.Substring(i, 1);
                            switch (str)
                            {
                                case "(":
                                    nbparenthesis++;
                                    break;
                                case ")":
                                    nbparenthesis--;
                                    break;
                            }

                            // For "2;3);4" this happens at i = 3. "MUL(" plus "2;3)" gives the
                            // argument "MUL(2;3)", and ";4" remains.
                            if (nbparenthesis == -1)
                            {
                                tmpArguments.Add(before + argumentsString.Substring(0, (i + 1)));
                                argumentsString = argumentsString.Substring(i + 1);
                                // Drops the separator after the closed function, so ";4" becomes
                                // "4" and the next pass reads it as the last argument.
                                argumentsString = argumentsString.IndexOf(';') == 0
                                    ? argumentsString.Substring(1)
                                    : argumentsString;
                            }

                            // Moves to the next character. The do-while exits right after the
                            // matching ')' is found, so the outer loop goes on with the text after
                            // it.
                            i++;
                        } while (nbparenthesis != -1);
                    }
                }
            }
            else
            {
                // Reached when the text from the first '(' does not end with ')', as in
                // "ADD(1;2)x". The message is stored on the field and the same parentheses error
                // is thrown.
                SourceField.ErrorMessage =
                             "Formula definition error : formula must have the same number of opening and closing parentheses \n "
                             + SourceField.FormFieldDefinition.GetName(_languageCode) + " - " + SourceField.FormFieldDefinition.DefaultOrder + " "
                             + $"- {SourceField.FormFieldDefinitionId} "
                             + "- " + SourceField.FormFieldDefinition.FormulaDefinition + " - " +
                             SourceField.FormFieldDefinition.FormulaValues;
                throw new FormulaException(SourceField.ErrorMessage, nameof(FillArguments));
            }

            // "F()" becomes an empty string once its parentheses are stripped, so the loop adds
            // nothing and the function ends with no arguments.
            if (tmpArguments.Count == 0)
            {
                return;
            }

            //Once we have all our arguments - do the magical job : convert all strings arguments into custom FormulaArgument arguments cause we can have for different argument type
            foreach (string args in tmpArguments)
            {
                // Conversion keeps source order, which the positional checks in Evaluate depend
                // on. A nested formula that fails to parse throws from here and aborts the whole
                // parse.
                Arguments.Add(ConvertStringToArgument(args));
            }
        }

        /// <summary>
        /// Tries the kinds in a fixed order: empty, quoted string, Guid, decimal, bool, function
        /// call, and otherwise plain string. The order matters, so "1" becomes a number, and a
        /// quoted "ADD(1;2)" stays a string and is not parsed as a formula.
        /// </summary>
        private FormulaArgument ConvertStringToArgument(string valueArgumentStr)
        {
            // Empty texts come from adjacent separators. For example, "ADD(1;;2)" yields an empty
            // string constant between the two numbers.
            if (String.IsNullOrEmpty(valueArgumentStr))
            {
                return new FormulaArgument(FormulaArgument.ArgumentType.ConstantString)
                {
                    ValueStr = ""
                };
            }

            // Only texts of at least three characters lose their quotes. The two-character text ""
            // keeps both quote characters and ends up as a plain string constant further down.
            if (valueArgumentStr.Length >= 3 && valueArgumentStr[0] == '"' &&
                valueArgumentStr[valueArgumentStr.Length - 1] == '"')
            {
                valueArgumentStr = valueArgumentStr.Substring(1, valueArgumentStr.Length - 2);
                return new FormulaArgument(FormulaArgument.ArgumentType.ConstantString)
                {
                    ValueStr = valueArgumentStr
                };
            }

            // Any format accepted by Guid.TryParse counts. A Guid that matches a standard field
            // definition on the attached object becomes a field reference; any other Guid becomes
            // a constant.
            if (Guid.TryParse(valueArgumentStr, out Guid guid))
            {
                // if it's an id of standard field
                SelvedexObjectFieldModel f = AttachedObject.GetStandardFieldByDefId(guid);

                // A field that is found becomes a live reference, so its current value is read
                // when the formula is evaluated, not when it is parsed.
                if (f != null)
                {
                    return new FormulaArgument(FormulaArgument.ArgumentType.ObservationField)
                    {
                        Field = f
                    };
                }

                // its a constant Guid
                return new FormulaArgument(FormulaArgument.ArgumentType.ConstantGuid)
                {
                    ValueId = guid
                };
            }

            // decimal.TryParse uses the current culture's number format, so which separators are
            // accepted depends on the device culture.
            if (decimal.TryParse(valueArgumentStr, out decimal valueNumeric))
            {
                return new FormulaArgument(FormulaArgument.ArgumentType.ConstantNumeric)
                {
                    ValueNum = valueNumeric
                };
            }

            // bool.TryParse accepts "true" and "false" in any letter case.
            if (bool.TryParse(valueArgumentStr, out bool valueBool))
            {
                return new FormulaArgument(FormulaArgument.ArgumentType.ConstantBoolean)
                {
                    ValueBl = valueBool
                };
            }

            // The nested expression shares this field and language. Its empty values string skips
            // placeholder substitution, and its own arguments are split recursively by its
            // constructor.
            if (GetFunctionType(valueArgumentStr) != 0)
            {
                FormulaExpression t = new FormulaExpression(SourceField, valueArgumentStr, "", _languageCode);
                return new FormulaArgument(FormulaArgument.ArgumentType.Formula)
                {
                    Formula = t
                };
            }

            // it's a constant string
            return new FormulaArgument(FormulaArgument.ArgumentType.ConstantString)
            {
                ValueStr = valueArgumentStr
            };
        }

        /// <summary>
        /// Turns a nested formula's result into an argument for the parent function. A Guid is
        /// resolved to a field again, and an int becomes numeric, so GET_YEAR feeds arithmetic.
        /// </summary>
        private FormulaArgument ConvertFormulaResultAsArgument(object formulaResult)
        {
            switch (formulaResult)
            {
                case string str:
                    // A string result that begins with a known function name is parsed into a new
                    // nested expression rather than kept as text.
                    if (GetFunctionType(str) != 0)
                    {
                        // const string contains something like functionName(arg1;...;argN).
                        var t = new FormulaExpression(SourceField, str, "", _languageCode);
                        return new FormulaArgument(FormulaArgument.ArgumentType.Formula)
                        {
                            Formula = t
                        };
                    }

                    return new FormulaArgument(FormulaArgument.ArgumentType.ConstantString)
                    {
                        ValueStr = str
                    };
                // A decimal result, for example from ADD, stays numeric, so numeric checks in the
                // parent still pass.
                case decimal deci:
                    return new FormulaArgument(FormulaArgument.ArgumentType.ConstantNumeric)
                    {
                        ValueNum = deci
                    };
                // The same resolution as for Guid literals: a matching standard field becomes a
                // field reference, and any other Guid a constant.
                case Guid g:
                    var f = AttachedObject.GetStandardFieldByDefId(g);
                    if (f != null)
                    {
                        return new FormulaArgument(FormulaArgument.ArgumentType.ObservationField)
                        {
                            Field = f
                        };
                    }

                    return new FormulaArgument(FormulaArgument.ArgumentType.ConstantGuid)
                    {
                        ValueId = g
                    };
                // A boolean result becomes ConstantBoolean, the type that BOOL_AND, BOOL_OR and
                // the tab functions require for their inputs.
                case bool b:
                    return new FormulaArgument(FormulaArgument.ArgumentType.ConstantBoolean)
                    {
                        ValueBl = b
                    };
                // An int widens to decimal without loss.
                case int n:
                    return new FormulaArgument(FormulaArgument.ArgumentType.ConstantNumeric)
                    {
                        ValueNum = n
                    };
                // The date is turned into text with the current culture's default format, so a
                // parent function receives a string and not a date.
                case DateTimeOffset dto:
                    return new FormulaArgument(FormulaArgument.ArgumentType.ConstantString)
                    {
                        ValueStr = dto.ToString()
                    };
                // Null and any type not listed here, such as double results, become an empty
                // string constant. The value is lost at this point.
                default:
                    return new FormulaArgument(FormulaArgument.ArgumentType.ConstantString)
                    {
                        ValueStr = ""
                    };
            }
        }

        /// <summary>
        /// Execute the formula on all arguments and giving a result to the formula
        /// </summary>
        /// <returns></returns>
        public async Task<object> Evaluate()
        {
            // Initialize arguments/Params
            EvaluateArguments.Clear();

            // Check the type of the source ObservationFormField
            foreach (var argument in Arguments)
            {
                //if the argument of our expression is an ObservationField we add it directly
                if (argument.Type == FormulaArgument.ArgumentType.ObservationField)
                {
                    // Field references pass through unchanged, and their values are read later by
                    // the function or helper.
                    EvaluateArguments.Add(argument);
                    continue;
                }

                //if the argument of our expression is an Formula (like FUNCTION(arg1;arg2;arg3;...;argN)),
                //we execute it and create a result argument from the result of the called function
                if (argument.Type == FormulaArgument.ArgumentType.Formula)
                {
                    // Nested formulas are awaited one after another in argument order, depth
                    // first, before the outer count checks run. Any side effects of a nested SET_
                    // function therefore happen even when the outer function then rejects its
                    // arguments.
                    object result = await argument.Formula.Evaluate();

                    // The raw result is typed here so the function branches below can test
                    // argument types as they do for parsed constants.
                    var functionArgument = ConvertFormulaResultAsArgument(result);
                    EvaluateArguments.Add(functionArgument);
                    continue;
                }

                // Constants pass through as the same instances that Arguments holds.
                EvaluateArguments.Add(argument);
            }


            // Each branch checks the argument count and types it needs before it reads positions,
            // so index access below stays within range. Any Function value without a branch
            // reaches the default case.
            switch (Function)
            {
                // Basic math functions
                case LanraVel.Common.Model.Enums.FormulaFunctions.ABS:
                    // Guards the single-argument call below. With any other count, indexing or
                    // ignoring extra arguments would silently change the result.
                    if (EvaluateArguments.Count != 1)
                    {
                        throw new FormulaException("FormulaFunctions.Math.Abs can only contain one single argument", EvaluateArguments, nameof(Evaluate));
                    }

                    return await FormulaHelper.Math.Abs(EvaluateArguments[0]);
                case LanraVel.Common.Model.Enums.FormulaFunctions.ADD:
                    // ADD, MUL, SUB, MAX and MIN take the whole argument list, and their count
                    // rules are left to FormulaHelper.Math.
                    return await FormulaHelper.Math.Add(EvaluateArguments);
                case LanraVel.Common.Model.Enums.FormulaFunctions.MUL:
                    return await FormulaHelper.Math.Mul(EvaluateArguments);
                case LanraVel.Common.Model.Enums.FormulaFunctions.DIV:
                    if (EvaluateArguments.Count != 2)
                    {
                        throw new FormulaException("FormulaFunctions.Math.Div must exactly contain two arguments", EvaluateArguments, nameof(Evaluate));
                    }
                    // Order matters: the first argument goes first to Div and the second second,
                    // as the parameter order shows.
                    return await FormulaHelper.Math.Div(EvaluateArguments[0], EvaluateArguments[1]);
                case LanraVel.Common.Model.Enums.FormulaFunctions.SUB:
                    return await FormulaHelper.Math.Sub(EvaluateArguments);
                case LanraVel.Common.Model.Enums.FormulaFunctions.MAX:
                    return await FormulaHelper.Math.Max(EvaluateArguments);
                case LanraVel.Common.Model.Enums.FormulaFunctions.MIN:
                    return await FormulaHelper.Math.Min(EvaluateArguments);
                case LanraVel.Common.Model.Enums.FormulaFunctions.CEILING:
                    if (EvaluateArguments.Count != 1)
                    {
                        throw new FormulaException("FormulaFunctions.Math.Ceiling must exactly contain one argument", EvaluateArguments, nameof(Evaluate));
                    }

                    // Reads ValueNum directly, so an argument without a numeric value yields null
                    // instead of an exception. For example, 2.1 gives 3 and -2.1 gives -2.
                    return EvaluateArguments[0].ValueNum == null ? null : (object)Math.Ceiling(EvaluateArguments[0].ValueNum.Value);
                case LanraVel.Common.Model.Enums.FormulaFunctions.FLOOR:
                    if (EvaluateArguments.Count != 1)
                    {
                        throw new FormulaException("FormulaFunctions.Math.Ceiling must exactly contain one argument", EvaluateArguments, nameof(Evaluate));
                    }

                    if (EvaluateArguments[0].ValueNum == null)
                    {
                        return null;
                    }

                    // Math.Floor rounds toward negative infinity. For example, 2.9 gives 2 and
                    // -2.1 gives -3.
                    return EvaluateArguments[0].ValueNum == null ? null : (object)Math.Floor(EvaluateArguments[0].ValueNum.Value);
                case LanraVel.Common.Model.Enums.FormulaFunctions.LIMIT_MAX_MIN:
                    // Three or four arguments are accepted and the whole list is passed, so the
                    // helper decides what an optional fourth one means.
                    if (EvaluateArguments.Count != 3 && EvaluateArguments.Count != 4)
                    {
                        throw new FormulaException("FormulaFunctions.LIMIT_MAX_MIN must contain three or four arguments", EvaluateArguments, nameof(Evaluate));
                    }

                    return await FormulaHelper.Math.LimitMaxMin(EvaluateArguments);

                //  Map functions
                case LanraVel.Common.Model.Enums.FormulaFunctions.GET_POSITION:

                    // The argument is optional: with none, null is passed, and with one, its
                    // ValueStr is passed.
                    if (EvaluateArguments.Count > 1)
                    {
                        throw new FormulaException("FormulaFunctions.GET_POSITION cannot contain more than 1 argument", EvaluateArguments, nameof(Evaluate));
                    }

                    // The helper result is returned as it comes, without await.
                    return FormulaHelper.Map
                        .GetPosition(AttachedObject, EvaluateArguments.Count > 0 ? EvaluateArguments[0].ValueStr : null);

                case LanraVel.Common.Model.Enums.FormulaFunctions.GET_LV95_POSITION:

                    if (EvaluateArguments.Count > 1)
                    {
                        throw new FormulaException("FormulaFunctions.GET_LV95_POSITION cannot contain more than 1 argument", EvaluateArguments, nameof(Evaluate));
                    }

                    return FormulaHelper.Map.GetLv95Position(AttachedObject,
                        EvaluateArguments.Count > 0 ? EvaluateArguments[0].ValueStr : null);

                case LanraVel.Common.Model.Enums.FormulaFunctions.BP_DISTANCE:
                    // Exactly two arguments, and both must be field references, because only a
                    // field has the Bezugspunkt read below.
                    if (EvaluateArguments.Count != 2)
                    {
                        throw new FormulaException("FormulaFunctions.BP_DISTANCE must exactly contain two arguments", EvaluateArguments, nameof(Evaluate));
                    }

                    var arg1 = EvaluateArguments[0];
                    var arg2 = EvaluateArguments[1];

                    if (arg1.Type != FormulaArgument.ArgumentType.ObservationField)
                    {
                        throw new FormulaException("FormulaFunctions.BP_DISTANCE arguments must be type of id", EvaluateArguments, nameof(Evaluate));
                    }

                    if (arg2.Type != FormulaArgument.ArgumentType.ObservationField)
                    {
                        throw new FormulaException("FormulaFunctions.BP_DISTANCE arguments must be type of id", EvaluateArguments, nameof(Evaluate));
                    }

                    // Each field's Bezugspunkt is handed to FormulaHelper.Map.GetDistance, and its
                    // result is returned as it comes, without await.
                    return FormulaHelper.Map.GetDistance(arg1.Field.Bezugspunkt, arg2.Field.Bezugspunkt);

                // Uses the field value if set, else retrieves the elevation
                case LanraVel.Common.Model.Enums.FormulaFunctions.GET_ELEVATION:
                    try
                    {
                        // Any arguments are ignored. A value already on the source field wins, and
                        // only when its ValueNum is null is the elevation looked up from the
                        // attached object's latitude and longitude.
                        decimal? elevation = SourceField.ValueNum ?? await FormulaHelper.Map.GetElevation(AttachedObject.Latitude, AttachedObject.Longitude);
                        return elevation;
                    }
                    catch (Exception ex)
                    {
                        // Only the message of the inner exception is kept in the rethrown
                        // FormulaException.
                        throw new FormulaException(ex.Message, nameof(Evaluate));
                    }

                case LanraVel.Common.Model.Enums.FormulaFunctions.GET_LAMB93_POSITION:
                    // Same optional-argument rule as GET_POSITION: none gives null, and one gives
                    // its ValueStr.
                    if (EvaluateArguments.Count > 1)
                    {
                        throw new FormulaException("FormulaFunctions.GET_LAMB93_POSITION cannot contain more than 1 argument", EvaluateArguments, nameof(Evaluate));
                    }

                    return FormulaHelper.Map.GetLambert93Position(AttachedObject,
                        EvaluateArguments.Count > 0 ? EvaluateArguments[0].ValueStr : null);

                // List Functions
                case LanraVel.Common.Model.Enums.FormulaFunctions.GET_LIST_ITEM_TEXT:
                    // The single argument must be a field reference, since the selected list item
                    // is read from that field's Values.
                    if (EvaluateArguments.Count != 1)
                    {
                        throw new FormulaException("FormulaFunctions.GET_LIST_ITEM_TEXT must contain one argument", EvaluateArguments, nameof(Evaluate));
                    }

                    var field = EvaluateArguments[0];

                    if (field.Type != FormulaArgument.ArgumentType.ObservationField)
                    {
                        throw new FormulaException("FormulaFunctions.GET_LIST_ITEM_TEXT first argument must be the Guid of a form field", EvaluateArguments, nameof(Evaluate));
                    }

                    // Only the first value's ValueListItemId is used. With no values,
                    // FirstOrDefault returns the default of that type.
                    var v = field.Field.Values.Select(f => f.ValueListItemId).FirstOrDefault();

                    // The language code picks which translation of the item text comes back.
                    return FormulaHelper.List.GetListItemText(field.Field, v, _languageCode);
                case LanraVel.Common.Model.Enums.FormulaFunctions.GET_LIST_ITEM_VALUE:

                    // One or two arguments. The second, when present, must be a numeric index, as
                    // checked below.
                    if (EvaluateArguments.Count != 1 && EvaluateArguments.Count != 2)
                    {
                        throw new FormulaException("FormulaFunctions.GET_LIST_ITEM_VALUE must contain one or two arguments", EvaluateArguments, nameof(Evaluate));
                    }

                    var fieldArg = EvaluateArguments[0];
                    // listIndex is null when only the field is given, which leads to index -1
                    // further down.
                    var listIndex = EvaluateArguments.Count == 2 ? EvaluateArguments[1] : null;

                    if (fieldArg.Type != FormulaArgument.ArgumentType.ObservationField)
                    {
                        throw new FormulaException("FormulaFunctions.GET_LIST_ITEM_VALUE first argument must be the Guid of a form field", EvaluateArguments, nameof(Evaluate));
                    }

                    if (listIndex != null && listIndex.Type != FormulaArgument.ArgumentType.ConstantNumeric)
                    {
                        throw new FormulaException("FormulaFunctions.GET_LIST_ITEM_VALUE must be an index", EvaluateArguments, nameof(Evaluate));
                    }

                    var v2 = fieldArg.Field.Values.Select(f => f.ValueListItemId).FirstOrDefault();

                    // No index, or an index without ValueNum, gives -1. Otherwise the decimal is
                    // cast to int, which truncates toward zero, so 2.7 gives 2.
                    return FormulaHelper.List.GetListItemValue(fieldArg.Field, v2, listIndex?.ValueNum == null ? -1 : (int)listIndex.ValueNum.Value);

                case LanraVel.Common.Model.Enums.FormulaFunctions.GET_LIST_ITEM_VALUE_BY_CODE_AND_INDEX:

                    // Two or three arguments. The optional third one is passed as null when
                    // absent.
                    if (EvaluateArguments.Count != 2 && EvaluateArguments.Count != 3)
                    {
                        throw new FormulaException("FormulaFunctions.GET_LIST_ITEM_VALUE_BY_CODE_AND_INDEX must contain two or three arguments", EvaluateArguments, nameof(Evaluate));
                    }

                    // The first argument's Field is passed without the field-type check used by
                    // the other list functions.
                    return await FormulaHelper.List.GetListItemValueByCodeAndIndex(EvaluateArguments[0].Field,
                        EvaluateArguments[1],
                        EvaluateArguments.Count == 3 ? EvaluateArguments[2] : null, _languageCode);
                case LanraVel.Common.Model.Enums.FormulaFunctions.SET_LIST_ITEM_BY_VALUE:
                    // Accepts one or two arguments. A count of zero or more than two is rejected.
                    if (EvaluateArguments.Count == 0 || EvaluateArguments.Count > 2)
                    {
                        throw new FormulaException("FormulaFunctions.GET_LIST_ITEM_VALUE must contain at least one argument and max three arguments", EvaluateArguments, nameof(Evaluate));
                    }

                    var sfieldArg = EvaluateArguments[0];
                    // Without a second argument, the helper receives null as the value.
                    var value = EvaluateArguments.Count >= 2 ? EvaluateArguments[1] : null;

                    if (sfieldArg.Type != FormulaArgument.ArgumentType.ObservationField)
                    {
                        throw new FormulaException("FormulaFunctions.SET_LIST_ITEM_BY_VALUE first argument must be the Guid of a form field", EvaluateArguments, nameof(Evaluate));
                    }

                    // Both the formula's own field and the target field are passed, so the helper
                    // can tell where the formula lives and which list it changes.
                    return await FormulaHelper.List.SetListItemByValue(SourceField, sfieldArg.Field, value, _languageCode);

                // Same as the previous one - BUT there can we more than one argument
                case LanraVel.Common.Model.Enums.FormulaFunctions.SET_LIST_ITEM_BY_VALUE_V2:
                    // Accepts one to three arguments. Missing optional arguments become null.
                    if (EvaluateArguments.Count == 0 || EvaluateArguments.Count > 3)
                    {
                        throw new FormulaException("FormulaFunctions.GET_LIST_ITEM_VALUE must contain at least one argument and max three arguments", EvaluateArguments, nameof(Evaluate));
                    }

                    var sfieldArgV2 = EvaluateArguments[0];
                    var val = EvaluateArguments.Count >= 2 ? EvaluateArguments[1] : null;
                    // The third argument is passed only when all three are given.
                    var addInOneListForm = EvaluateArguments.Count == 3 ? EvaluateArguments[2] : null;

                    if (sfieldArgV2.Type != FormulaArgument.ArgumentType.ObservationField)
                    {
                        throw new FormulaException("FormulaFunctions.SET_LIST_ITEM_BY_VALUE first argument must be the Guid of a form field", EvaluateArguments, nameof(Evaluate));
                    }

                    // Unlike the first variant, no language code is passed here.
                    return await FormulaHelper.List.SetListItemByValueV2(SourceField, sfieldArgV2.Field, val, addInOneListForm);
                case LanraVel.Common.Model.Enums.FormulaFunctions.SET_LIST_ITEM_BY_CODE:
                    if (EvaluateArguments.Count != 1)
                    {
                        throw new FormulaException("FormulaFunctions.SET_LIST_ITEM_BY_CODE must contain one argument", EvaluateArguments, nameof(Evaluate));
                    }

                    // Only the type is checked. A string, number or field reference may carry the
                    // code.
                    var codeArg = EvaluateArguments[0];

                    // Here the argument is a code
                    if (codeArg != null && codeArg.Type != FormulaArgument.ArgumentType.ConstantNumeric &&  codeArg.Type != FormulaArgument.ArgumentType.ConstantString &&
                        codeArg.Type != FormulaArgument.ArgumentType.ObservationField)
                    {
                        throw new FormulaException("FormulaFunctions.SET_LIST_ITEM_BY_VALUE first argument must be a code", EvaluateArguments, nameof(Evaluate));
                    }
                    // The source field itself is the target, and no separate field argument is
                    // taken.
                    return await FormulaHelper.List.SetListItemByCode(SourceField, codeArg);

                case LanraVel.Common.Model.Enums.FormulaFunctions.SET_PDF:
                    // At least one argument is required, and the second is optional.
                    if (EvaluateArguments.Count < 1)
                    {
                        throw new FormulaException("FormulaFunctions.SET_PDF must contain a least one argument", EvaluateArguments, nameof(Evaluate));
                    }

                    // When a third argument is given, it must be a field reference. Only the first
                    // two arguments are passed to the helper.
                    if (EvaluateArguments.Count > 2 && EvaluateArguments[2].Type != FormulaArgument.ArgumentType.ObservationField)
                    {
                        throw new FormulaException("FormulaFunctions.SET_PDF third argument must be a form field", EvaluateArguments, nameof(Evaluate));
                    }

                    return await FormulaHelper.Others.SetPdf(SourceField, EvaluateArguments[0], EvaluateArguments.Count > 1 ? EvaluateArguments[1] : null);

                // Equals && Not Equals for Selectables lists
                case LanraVel.Common.Model.Enums.FormulaFunctions.EQUALS_LIST_VALUE:
                case LanraVel.Common.Model.Enums.FormulaFunctions.NOT_EQUALS_TO_LIST_VALUE:
                {
                    // Arguments come in triples: field, index, value to compare. Three, six, nine
                    // and so on are accepted.
                    if (EvaluateArguments.Count < 3)
                    {
                        throw new FormulaException($"FormulaFunctions.{Enum.GetName(typeof(LanraVel.Common.Model.Enums.FormulaFunctions), Function)} must contain at least three arguments (or 3n)", EvaluateArguments, nameof(Evaluate));
                    }

                    // Rejects counts that leave a partial group. For example, four arguments fail
                    // here, while six form two groups.
                    if (EvaluateArguments.Count % 3 != 0)
                    {
                        throw new FormulaException($"FormulaFunctions.{Enum.GetName(typeof(LanraVel.Common.Model.Enums.FormulaFunctions), Function)} must have an even number of arguments (3n arguments)", EvaluateArguments, nameof(Evaluate));
                    }

                    // EQUALS_LIST_VALUE starts true and ANDs every group, so all groups must
                    // match. NOT_EQUALS_TO_LIST_VALUE starts false and ORs every group's negation,
                    // so it is true when any group does not match. For example, with two groups
                    // matching and not matching, the first returns false and the second true.
                    bool retValue = Function == LanraVel.Common.Model.Enums.FormulaFunctions.EQUALS_LIST_VALUE;

                    // For six arguments the groups start at i = 0 and i = 3. Every group is
                    // checked and compared, even after the result is already settled.
                    for (int i = 0; i < EvaluateArguments.Count; i += 3)
                    {
                        var fieldArga = EvaluateArguments[i];
                        var valueArg = EvaluateArguments[i + 1];
                        var propertyArg = EvaluateArguments[i + 2];

                        if (fieldArga.Type != FormulaArgument.ArgumentType.ObservationField)
                        {
                            throw new FormulaException($"FormulaFunctions.{Enum.GetName(typeof(LanraVel.Common.Model.Enums.FormulaFunctions), Function)} argument index {i} must be the Guid of a form field", EvaluateArguments, nameof(Evaluate));
                        }
                        // The index must carry a numeric value. It is cast to int below, which
                        // truncates any fraction.
                        if (valueArg == null || valueArg.ValueNum == null)
                        {
                            throw new FormulaException($"FormulaFunctions.{Enum.GetName(typeof(LanraVel.Common.Model.Enums.FormulaFunctions), Function)} argument index {i} must be an index", EvaluateArguments, nameof(Evaluate));
                        }
                        // The value to compare may be a string, a number or a field reference
                        // whose current value is compared.
                        if (propertyArg == null || (propertyArg.Type != FormulaArgument.ArgumentType.ConstantString &&  propertyArg.Type != FormulaArgument.ArgumentType.ConstantNumeric &&
                                                    propertyArg.Type != FormulaArgument.ArgumentType.ObservationField))
                        {
                            throw new FormulaException($"FormulaFunctions.{Enum.GetName(typeof(LanraVel.Common.Model.Enums.FormulaFunctions), Function)} argument index {i} must be the value to compare as string", EvaluateArguments, nameof(Evaluate));
                        }

                        if (Function == LanraVel.Common.Model.Enums.FormulaFunctions.EQUALS_LIST_VALUE)
                        {
                            // The field argument, the truncated index and the compare value go to
                            // EqualsListValue. Its result is folded into retValue as described
                            // above.
                            retValue &= FormulaHelper.Others.EqualsListValue(fieldArga, (int) valueArg.ValueNum.Value,
                                EvaluateArguments[i + 2]);
                        }
                        else
                        {
                            retValue |= !FormulaHelper.Others.EqualsListValue(fieldArga, (int) valueArg.ValueNum.Value,
                                EvaluateArguments[i + 2]);
                        }
                    }

                    return retValue;
                }
                //Same as EQUALS and NOT_EQUALS - except here we put a tab ID as first argument
                case LanraVel.Common.Model.Enums.FormulaFunctions.RULE_ON_TAB:
                case LanraVel.Common.Model.Enums.FormulaFunctions.CLEAN_ON_TAB:
                {
                    // One tab id plus at least one triple: four, seven, ten and so on arguments.
                    if (EvaluateArguments.Count < 4)
                    {
                        throw new FormulaException($"FormulaFunctions.{Enum.GetName(typeof(LanraVel.Common.Model.Enums.FormulaFunctions), Function)} must contain at least four arguments : 1 tabId and 3n arguments", EvaluateArguments,
                            nameof(Evaluate));
                    }

                    // Subtracting the tab id must leave whole triples. For example, seven
                    // arguments give two groups starting at 1 and 4.
                    if ((EvaluateArguments.Count - 1) % 3 != 0)
                    {
                        throw new FormulaException($"FormulaFunctions.{Enum.GetName(typeof(LanraVel.Common.Model.Enums.FormulaFunctions), Function)} must have an odd number of arguments : 1 tabId and 3n arguments", EvaluateArguments,
                            nameof(Evaluate));
                    }

                    // RULE_ON_TAB starts true and needs every group to match. CLEAN_ON_TAB starts
                    // false and becomes true when any group matches.
                    bool retValue = Function == LanraVel.Common.Model.Enums.FormulaFunctions.RULE_ON_TAB;

                    // The loop starts at 1, so the tab id in position 0 is not read in this
                    // method.
                    for (int i = 1; i < EvaluateArguments.Count; i += 3)
                    {
                        var valueArg = EvaluateArguments[i];
                        var valueToCompareIndex = EvaluateArguments[i + 1];
                        var valueToCompare = EvaluateArguments[i + 2];

                        // The same per-group checks as EQUALS_LIST_VALUE, applied from position 1
                        // on.
                        if (valueArg.Type != FormulaArgument.ArgumentType.ObservationField)
                        {
                            throw new FormulaException($"FormulaFunctions.{Enum.GetName(typeof(LanraVel.Common.Model.Enums.FormulaFunctions), Function)} argument index {i} must be the Guid of a form field", EvaluateArguments, nameof(Evaluate));
                        }

                        if (valueToCompareIndex == null || valueToCompareIndex.ValueNum == null)
                        {
                            throw new FormulaException($"FormulaFunctions.{Enum.GetName(typeof(LanraVel.Common.Model.Enums.FormulaFunctions), Function)} argument index {i} must be an index", EvaluateArguments, nameof(Evaluate));
                        }

                        if (valueToCompare == null || (valueToCompare.Type != FormulaArgument.ArgumentType.ConstantString &&  valueToCompare.Type != FormulaArgument.ArgumentType.ConstantNumeric &&
                                                       valueToCompare.Type != FormulaArgument.ArgumentType.ObservationField))
                        {
                            throw new FormulaException($"FormulaFunctions.{Enum.GetName(typeof(LanraVel.Common.Model.Enums.FormulaFunctions), Function)} argument index {i} must be the value to compare as string", EvaluateArguments, nameof(Evaluate));
                        }

                        if (Function == LanraVel.Common.Model.Enums.FormulaFunctions.RULE_ON_TAB)
                        {
                            retValue &= FormulaHelper.Others.EqualsListValue(valueArg, (int) valueToCompareIndex.ValueNum.Value,
                                EvaluateArguments[i + 2]);
                        }
                        else
                        {
                            // Unlike NOT_EQUALS_TO_LIST_VALUE, the match result is not negated, so
                            // CLEAN_ON_TAB is an OR of matches.
                            retValue |= FormulaHelper.Others.EqualsListValue(valueArg, (int) valueToCompareIndex.ValueNum.Value,
                                EvaluateArguments[i + 2]);
                        }
                    }

                    return retValue;
                }
                case LanraVel.Common.Model.Enums.FormulaFunctions.IS_ACTIVE_ON_TAB:
                case LanraVel.Common.Model.Enums.FormulaFunctions.IS_VISIBLE_ON_TAB:
                {
                    // Exactly a tab id and one boolean. The tab id in position 0 is not read here.
                    if (EvaluateArguments.Count != 2)
                    {
                        throw new FormulaException($"FormulaFunctions.{Enum.GetName(typeof(LanraVel.Common.Model.Enums.FormulaFunctions), Function)} must contain 2 arguments : 1 tabId and 1 argument/formula", EvaluateArguments, nameof(Evaluate));
                    }

                    var valueArg = EvaluateArguments[1];

                    // A direct field reference fails this check. A nested formula returning bool
                    // passes, because its result was turned into ConstantBoolean above.
                    if (valueArg.Type != FormulaArgument.ArgumentType.ConstantBoolean)
                    {
                        throw new FormulaException($"FormulaFunctions.{Enum.GetName(typeof(LanraVel.Common.Model.Enums.FormulaFunctions), Function)} argument index 1 must be a boolean formula or a boolean field", EvaluateArguments, nameof(Evaluate));
                    }

                    // Returns only the boolean. The tab id is left for whoever handles these
                    // post-rendering formulas.
                    return valueArg.ValueBl;
                }

                // And, Or, Equals, Not_Equals
                case LanraVel.Common.Model.Enums.FormulaFunctions.AND:
                case LanraVel.Common.Model.Enums.FormulaFunctions.OR:
                case LanraVel.Common.Model.Enums.FormulaFunctions.EQUALS:
                case LanraVel.Common.Model.Enums.FormulaFunctions.NOT_EQUALS:
                {
                    // Arguments are compared in pairs: two, four, six and so on are accepted.
                    if (EvaluateArguments.Count < 2)
                    {
                        throw new FormulaException($"FormulaFunctions.{Enum.GetName(typeof(LanraVel.Common.Model.Enums.FormulaFunctions), Function)} must contain at least two arguments (or 2n)", EvaluateArguments, nameof(Evaluate));
                    }

                    // An odd count would leave an unpaired argument for i + 1 to read beyond the
                    // list.
                    if (EvaluateArguments.Count % 2 != 0)
                    {
                        throw new FormulaException($"FormulaFunctions.{Enum.GetName(typeof(LanraVel.Common.Model.Enums.FormulaFunctions), Function)} must have an even number of arguments (2n arguments)", EvaluateArguments, nameof(Evaluate));
                    }

                    // This case never sees BOOL_AND, so only AND starts true and combines with &=.
                    // OR, EQUALS and NOT_EQUALS start false and combine with |=. The helper
                    // compares each pair for equality, and NOT_EQUALS takes its negation.
                    bool retValue = Function == LanraVel.Common.Model.Enums.FormulaFunctions.BOOL_AND || Function == LanraVel.Common.Model.Enums.FormulaFunctions.AND;

                    // For four arguments the pairs are (0,1) and (2,3). EQUALS is true when either
                    // pair matches, and NOT_EQUALS when either pair differs.
                    for (int i = 0; i < EvaluateArguments.Count; i += 2)
                    {
                        if (Function == LanraVel.Common.Model.Enums.FormulaFunctions.BOOL_AND || Function == LanraVel.Common.Model.Enums.FormulaFunctions.AND)
                        {
                            // Function is passed along, so the helper knows which operator called
                            // it.
                            retValue &= await FormulaHelper.Others.Equals(AttachedObject, EvaluateArguments[i], EvaluateArguments[i + 1], Function);
                        }
                        else
                        {
                            // Comparing the helper's result with the NOT_EQUALS flag flips it only
                            // for NOT_EQUALS. For example, an equal pair gives true != true, which
                            // is false, for NOT_EQUALS.
                            retValue |= await FormulaHelper.Others.Equals(AttachedObject, EvaluateArguments[i], EvaluateArguments[i + 1], Function) != (Function == LanraVel.Common.Model.Enums.FormulaFunctions.NOT_EQUALS);
                        }
                    }

                    return retValue;
                }
                // Boolean operations
                case LanraVel.Common.Model.Enums.FormulaFunctions.BOOL_AND:
                case LanraVel.Common.Model.Enums.FormulaFunctions.BOOL_OR:
                {
                    // No count check applies: with no arguments, BOOL_AND returns true and BOOL_OR
                    // returns false.
                    bool retValue = Function == LanraVel.Common.Model.Enums.FormulaFunctions.BOOL_AND;

                    foreach (var argument in EvaluateArguments)
                    {
                        // Only booleans are accepted, whether a true or false literal or a nested
                        // formula result. Field references are rejected.
                        if (argument.Type != FormulaArgument.ArgumentType.ConstantBoolean)
                        {
                            throw new FormulaException($"FormulaFunctions.{Enum.GetName(typeof(LanraVel.Common.Model.Enums.FormulaFunctions), Function)} argument index {EvaluateArguments.IndexOf(argument)} must be a boolean formula or a boolean field", EvaluateArguments, nameof(Evaluate));
                        }

                        if (Function == LanraVel.Common.Model.Enums.FormulaFunctions.BOOL_AND)
                        {
                            // Every argument is read, with no early exit once the result is
                            // settled.
                            retValue &= argument.ValueBl;
                        }
                        else
                        {
                            retValue |= argument.ValueBl;
                        }
                    }

                    return retValue;
                }
                case LanraVel.Common.Model.Enums.FormulaFunctions.MODULES_AND:
                case LanraVel.Common.Model.Enums.FormulaFunctions.MODULES_OR:
                {
                    // One tab id plus at least one pair: three, five, seven and so on arguments.
                    if (EvaluateArguments.Count < 3)
                    {
                        throw new FormulaException($"FormulaFunctions.{Enum.GetName(typeof(LanraVel.Common.Model.Enums.FormulaFunctions), Function)} must contain at least three arguments (one tabId and 2n arguments)", EvaluateArguments, nameof(Evaluate));
                    }

                    // For five arguments the pairs are (1,2) and (3,4), and the tab id in position
                    // 0 is skipped.
                    if ((EvaluateArguments.Count - 1) % 2 != 0)
                    {
                        throw new FormulaException($"FormulaFunctions.{Enum.GetName(typeof(LanraVel.Common.Model.Enums.FormulaFunctions), Function)} must have an odd number of arguments 1 tabId argument and (2n arguments)", EvaluateArguments, nameof(Evaluate));
                    }

                    // MODULES_AND starts true and needs every pair to be equal. MODULES_OR starts
                    // false and needs any pair to be equal.
                    bool retValue = Function == LanraVel.Common.Model.Enums.FormulaFunctions.MODULES_AND;

                    for (int i = 1; i < EvaluateArguments.Count; i += 2)
                    {
                        // AND
                        if (Function == LanraVel.Common.Model.Enums.FormulaFunctions.MODULES_AND)
                        {
                            // The helper's equality result is used as it is, with no negation in
                            // either variant.
                            retValue &= await FormulaHelper.Others.Equals(AttachedObject, EvaluateArguments[i], EvaluateArguments[i + 1],
                                Function);
                        }
                        else // OR
                        {
                            retValue |= await FormulaHelper.Others.Equals(AttachedObject, EvaluateArguments[i], EvaluateArguments[i + 1],
                                Function);
                        }
                    }

                    return retValue;
                }
                case LanraVel.Common.Model.Enums.FormulaFunctions.CONCAT_BTN:
                    // The first two arguments are passed on their own and the rest as a list, so
                    // at least one list entry exists.
                    if (EvaluateArguments.Count < 3)
                    {
                        throw new FormulaException("FormulaFunctions.CONCAT_BTN must contain at least three arguments", EvaluateArguments, nameof(Evaluate));
                    }

                    FormulaHelper.Others.Concat_Btn(EvaluateArguments[0], EvaluateArguments[1],
                        EvaluateArguments.Skip(2).ToList(), _languageCode);
                    // The helper's result is not used, and the formula always yields null.
                    return null;
                case LanraVel.Common.Model.Enums.FormulaFunctions.CONCAT:
                    // The first argument is passed on its own and the rest as a list, so the list
                    // has at least one entry.
                    if (EvaluateArguments.Count < 2)
                    {
                        throw new FormulaException("FormulaFunctions.CONCAT must contain at least two arguments", EvaluateArguments, nameof(Evaluate));
                    }

                    return await FormulaHelper.String.Concat(EvaluateArguments[0], EvaluateArguments.Skip(1).ToList(), _languageCode);
                case LanraVel.Common.Model.Enums.FormulaFunctions.GET_VALUE:
                    // Exactly one argument, whose value is resolved by the helper in the given
                    // language.
                    if (EvaluateArguments.Count != 1)
                    {
                        throw new FormulaException("FormulaFunctions.GET_VALUE must contain one argument", EvaluateArguments, nameof(Evaluate));
                    }

                    return await FormulaHelper.String.GetValue(EvaluateArguments[0], _languageCode);
                case LanraVel.Common.Model.Enums.FormulaFunctions.REPLACE:
                    // Exactly three arguments, passed in order to the helper.
                    if (EvaluateArguments.Count != 3)
                    {
                        throw new FormulaException("FormulaFunctions.REPLACE must contain three argument", EvaluateArguments, nameof(Evaluate));
                    }

                    return await FormulaHelper.String.Replace(EvaluateArguments[0], EvaluateArguments[1], EvaluateArguments[2], _languageCode);
                case LanraVel.Common.Model.Enums.FormulaFunctions.LEFT:
                    if (EvaluateArguments.Count != 2 && EvaluateArguments[2].Type != FormulaArgument.ArgumentType.ConstantNumeric)
                    {
                        throw new FormulaException("FormulaFunctions.LEFT must contain two arguments", EvaluateArguments, nameof(Evaluate));
                    }

                    return await FormulaHelper.String.Left(EvaluateArguments[0], EvaluateArguments[1]);
                case LanraVel.Common.Model.Enums.FormulaFunctions.RIGHT:
                    if (EvaluateArguments.Count != 2 && EvaluateArguments[2].Type != FormulaArgument.ArgumentType.ConstantNumeric)
                    {
                        throw new FormulaException("FormulaFunctions.RIGHT must contain two arguments", EvaluateArguments, nameof(Evaluate));
                    }

                    return await FormulaHelper.String.Right(EvaluateArguments[0], EvaluateArguments[1]);
                case LanraVel.Common.Model.Enums.FormulaFunctions.IF:
                    // Two or three arguments. With two, the false branch argument is null.
                    if (EvaluateArguments.Count != 2 && EvaluateArguments.Count != 3)
                    {
                        throw new FormulaException("FormulaFunctions.IF must exactly contain three arguments", EvaluateArguments, nameof(Evaluate));
                    }

                    var condition = EvaluateArguments[0];

                    // The condition may be a field reference or a boolean constant, which includes
                    // a nested formula's boolean result.
                    if (condition.Type != FormulaArgument.ArgumentType.ObservationField && condition.Type != FormulaArgument.ArgumentType.ConstantBoolean)
                    {
                        throw new FormulaException("FormulaFunctions.IF first argument must be the Guid of a form field", EvaluateArguments, nameof(Evaluate));
                    }

                    var trueArg = EvaluateArguments[1];
                    var falseArg = EvaluateArguments.Count == 3 ? EvaluateArguments[2] : null;

                    // A field's ValueBl that is null counts as false. A constant is read through
                    // GetValue and cast to bool, which throws if the value is not a bool.
                    return await FormulaHelper.Others.If((bool)(condition.Type == FormulaArgument.ArgumentType.ObservationField ? condition.Field.ValueBl ?? false : await condition.GetValue()), trueArg, falseArg);

                case LanraVel.Common.Model.Enums.FormulaFunctions.IS_MANDANT:
                    if (EvaluateArguments.Count != 1)
                    {
                        throw new FormulaException("FormulaFunctions.IS_MANDANT must exactly contain one arguments", EvaluateArguments, nameof(Evaluate));
                    }

                    var mandantArg = EvaluateArguments[0];

                    // The argument must be a constant Guid. A Guid that matches a standard field
                    // on the object was turned into a field reference during parsing and fails
                    // this check.
                    if (mandantArg.Type != FormulaArgument.ArgumentType.ConstantGuid || mandantArg.ValueId == null)
                    {
                        throw new FormulaException(
                            "FormulaFunctions.IS_MANDANT first argument must be set with a constant Guid corresponding to a server mandant Id", EvaluateArguments.ToArray(), nameof(Evaluate));
                    }

                    // Checked after the argument checks, so an argument error is reported first.
                    if (AttachedObject == null)
                    {
                        throw new FormulaException("FormulaFunctions.IS_MANDANT is only supported on observations", EvaluateArguments, nameof(Evaluate));
                    }
                    // True only when the attached object's MandantId equals the given Guid.
                    return AttachedObject.MandantId == mandantArg.ValueId.Value;

                case LanraVel.Common.Model.Enums.FormulaFunctions.LCASE:
                    if (EvaluateArguments.Count != 1)
                    {
                        throw new FormulaException("FormulaFunctions.LCASE must exactly contain one argument", EvaluateArguments, nameof(Evaluate));
                    }

                    // Returns null when the value is null. Otherwise the value is turned into text
                    // and lower-cased with the current culture.
                    return (await EvaluateArguments[0].GetValue())?.ToString().ToLower();

                case LanraVel.Common.Model.Enums.FormulaFunctions.UCASE:
                    if (EvaluateArguments.Count != 1)
                    {
                        throw new FormulaException("FormulaFunctions.UCASE must exactly contain one argument", EvaluateArguments, nameof(Evaluate));
                    }

                    // Same as LCASE but upper-cased. A null value gives null, not an empty string.
                    return (await EvaluateArguments[0].GetValue())?.ToString().ToUpper();

                case LanraVel.Common.Model.Enums.FormulaFunctions.GET_HERITAGE_ID:
                    // This branch and the next two ignore any arguments and read a property
                    // straight from the attached object.
                    return AttachedObject.Id;

                case LanraVel.Common.Model.Enums.FormulaFunctions.GET_OBSERVATION_NAME:
                    return AttachedObject.Name;

                case LanraVel.Common.Model.Enums.FormulaFunctions.GET_OBSERVATION_NUMBER:
                    return AttachedObject.Number;

                case LanraVel.Common.Model.Enums.FormulaFunctions.GET_USER:
                case LanraVel.Common.Model.Enums.FormulaFunctions.GET_GROUP:
                    // At least one argument is required. The whole list and the Function are
                    // handed on, so the helper decides between user and group.
                    if (EvaluateArguments.Count == 0)
                    {
                        throw new FormulaException($"Formula {Function} should at least have one argument", EvaluateArguments, nameof(Evaluate));
                    }

                    return await FormulaHelper.Others.GetUserOrGroupForRole(AttachedObject, EvaluateArguments, Function);

                case LanraVel.Common.Model.Enums.FormulaFunctions.GET_DATETIME:
                    if (EvaluateArguments.Count > 0)
                    {
                        throw new FormulaException("FormulaFunctions.GET_DATETIME cannot contain arguments", EvaluateArguments, nameof(Evaluate));
                    }

                    // TruncateMicroseconds comes from Unit.Common.Tools. Passed to a parent
                    // formula, this value becomes its ToString text.
                    return DateTimeOffset.Now.TruncateMicroseconds();
                case LanraVel.Common.Model.Enums.FormulaFunctions.GET_YEAR:
                    if (EvaluateArguments.Count > 0)
                    {
                        throw new FormulaException("FormulaFunctions.GET_YEAR cannot contain arguments", EvaluateArguments, nameof(Evaluate));
                    }

                    var now = DateTimeOffset.Now;

                    // The year is returned as an int. Passed to a parent formula, an int becomes
                    // a numeric constant in ConvertFormulaResultAsArgument.
                    return now.Year;
                case LanraVel.Common.Model.Enums.FormulaFunctions.GET_USER_MAIL:
                    if (EvaluateArguments.Count > 0)
                    {
                        throw new FormulaException("FormulaFunctions.Others.GET_USER cannot contain arguments", EvaluateArguments, nameof(Evaluate));
                    }

                    // Takes no arguments. The helper result is returned without await.
                    return FormulaHelper.Others.GetUserMail();

                case LanraVel.Common.Model.Enums.FormulaFunctions.GET_VALUE_FROM_PARENT:
                    if (EvaluateArguments.Count != 1 && EvaluateArguments.Count != 2)
                    {
                        throw new FormulaException("FormulaFunctions.GET_VALUE_FROM_PARENT wrong number of arguments", EvaluateArguments, nameof(Evaluate));
                    }

                    // A Guid that resolved to a field on this object during parsing is a field
                    // reference, not a constant Guid, and is rejected here.
                    if (EvaluateArguments[0].Type != FormulaArgument.ArgumentType.ConstantGuid || EvaluateArguments[0].ValueId == null)
                    {
                        throw new FormulaException(
                            "FormulaFunctions.GET_VALUE_FROM_PARENT first argument must be set with a constant Guid corresponding to a server field definition Id", EvaluateArguments.ToArray(), nameof(Evaluate));
                    }

                    // Position defaults to 1 when the second argument is absent.
                    var position = 1;
                    if (EvaluateArguments.Count > 1)
                    {
                        // A missing ValueNum keeps 1. Otherwise the decimal is cast to int, which
                        // truncates toward zero, so 2.9 gives 2.
                        position = EvaluateArguments[1].ValueNum == null ? 1 : (int?)EvaluateArguments[1].ValueNum ?? 1;
                    }

                    // The lookup starts from the attached object's ParentId, not from the object
                    // itself.
                    return await FormulaHelper.Others.GetValueFromParent(AttachedObject.ParentId, EvaluateArguments[0].ValueId.Value, position);
                case LanraVel.Common.Model.Enums.FormulaFunctions.SET_VALUE_FROM_PARENT:
                    if (EvaluateArguments.Count != 2 && EvaluateArguments.Count != 3)
                    {
                        throw new FormulaException("FormulaFunctions.SET_VALUE_FROM_PARENT wrong number of arguments", EvaluateArguments, nameof(Evaluate));
                    }

                    if (EvaluateArguments[0].Type != FormulaArgument.ArgumentType.ConstantGuid || EvaluateArguments[0].ValueId == null)
                    {
                        throw new FormulaException(
                            "FormulaFunctions.SET_VALUE_FROM_PARENT first argument must be set with a constant Guid corresponding to a server field definition Id", EvaluateArguments.ToArray(), nameof(Evaluate));
                    }

                    // The value to write may be a string, a number or a field reference whose
                    // value is copied.
                    if (EvaluateArguments[1].Type != FormulaArgument.ArgumentType.ConstantString && EvaluateArguments[1].Type != FormulaArgument.ArgumentType.ConstantNumeric &&
                        EvaluateArguments[1].Type != FormulaArgument.ArgumentType.ObservationField)
                    {
                        throw new FormulaException(
                            "FormulaFunctions.SET_VALUE_FROM_PARENT first argument must be set with a constant string, numeric or an observationField", EvaluateArguments.ToArray(), nameof(Evaluate));
                    }

                    var setPosition = 1;
                    if (EvaluateArguments.Count > 2)
                    {
                        // Same position rule as GET_VALUE_FROM_PARENT: default 1, and any fraction
                        // is truncated.
                        setPosition = EvaluateArguments[2].ValueNum == null ? 1 : (int?)EvaluateArguments[2].ValueNum ?? 1;
                    }

                    await FormulaHelper.Others.SetValueToParent(AttachedObject.ParentId, EvaluateArguments[0].ValueId.Value, EvaluateArguments[1], setPosition, _languageCode);

                    // The write is awaited for its side effect, and the formula yields null.
                    return null;
                case LanraVel.Common.Model.Enums.FormulaFunctions.GREATER:
                    if (EvaluateArguments.Count != 2)
                    {
                        throw new FormulaException("FormulaFunctions.GREATER must exactly contain two arguments", EvaluateArguments, nameof(Evaluate));
                    }

                    // CompareTo returns a sign. GREATER maps it to > 0, and the next branches use
                    // >= 0, < 0, <= 0, == 0 and != 0 in the same way.
                    return (await FormulaArgumentExtension.CompareTo(EvaluateArguments[0], EvaluateArguments[1])) > 0;
                case LanraVel.Common.Model.Enums.FormulaFunctions.GREATER_OR_EQUALS:
                    if (EvaluateArguments.Count != 2)
                    {
                        throw new FormulaException("FormulaFunctions.GREATER_OR_EQUALS must exactly contain two arguments", EvaluateArguments, nameof(Evaluate));
                    }

                    return (await FormulaArgumentExtension.CompareTo(EvaluateArguments[0], EvaluateArguments[1])) >= 0;
                case LanraVel.Common.Model.Enums.FormulaFunctions.LESS:
                    if (EvaluateArguments.Count != 2)
                    {
                        throw new FormulaException("FormulaFunctions.LESS must exactly contain two arguments", EvaluateArguments, nameof(Evaluate));
                    }

                    return (await FormulaArgumentExtension.CompareTo(EvaluateArguments[0], EvaluateArguments[1])) < 0;
                case LanraVel.Common.Model.Enums.FormulaFunctions.LESS_OR_EQUALS:
                    if (EvaluateArguments.Count != 2)
                    {
                        throw new FormulaException("FormulaFunctions.LESS_OR_EQUALS must exactly contain two arguments", EvaluateArguments, nameof(Evaluate));
                    }

                    return (await FormulaArgumentExtension.CompareTo(EvaluateArguments[0], EvaluateArguments[1])) <= 0;
                case LanraVel.Common.Model.Enums.FormulaFunctions.EQUALS_TO:
                    if (EvaluateArguments.Count != 2)
                    {
                        throw new FormulaException("FormulaFunctions.EQUALS must exactly contain two arguments", EvaluateArguments, nameof(Evaluate));
                    }

                    return (await FormulaArgumentExtension.CompareTo(EvaluateArguments[0], EvaluateArguments[1])) == 0;
                case LanraVel.Common.Model.Enums.FormulaFunctions.NOT_EQUALS_TO:
                    if (EvaluateArguments.Count != 2)
                    {
                        throw new FormulaException("FormulaFunctions.NOT_EQUALS must exactly contain two arguments", EvaluateArguments, nameof(Evaluate));
                    }

                    return (await FormulaArgumentExtension.CompareTo(EvaluateArguments[0], EvaluateArguments[1])) != 0;
                case LanraVel.Common.Model.Enums.FormulaFunctions.IS_NULL:
                    if (EvaluateArguments.Count != 1)
                    {
                        throw new FormulaException("FormulaFunctions.IS_NULL must exactly contain one arguments", EvaluateArguments, nameof(Evaluate));
                    }

                    // The null test is done by FormulaArgumentExtension.IsNull, so what counts as
                    // null follows that helper.
                    return await FormulaArgumentExtension.IsNull(EvaluateArguments[0]);
                case LanraVel.Common.Model.Enums.FormulaFunctions.STARTS_WITH:
                case LanraVel.Common.Model.Enums.FormulaFunctions.ENDS_WITH:
                case LanraVel.Common.Model.Enums.FormulaFunctions.CONTAINS:
                    if (EvaluateArguments.Count != 2)
                    {
                        throw new FormulaException($"FormulaFunctions.{Enum.GetName(typeof(LanraVel.Common.Model.Enums.FormulaFunctions), Function)} must exactly contain two arguments", EvaluateArguments, nameof(Evaluate));
                    }

                    // Both values are turned into text, so numbers and fields are compared as
                    // strings.
                    string str1 = (await EvaluateArguments[0].GetValue())?.ToString();
                    string str2 = (await EvaluateArguments[1].GetValue())?.ToString();

                    // A null or empty text on either side gives false. For example,
                    // STARTS_WITH("abc";"") is false, even though "abc".StartsWith("") is true.
                    if (string.IsNullOrEmpty(str1) || string.IsNullOrEmpty(str2))
                    {
                        return false;
                    }

                    switch (Function)
                    {
                        case LanraVel.Common.Model.Enums.FormulaFunctions.STARTS_WITH:
                            // string.StartsWith(string) and EndsWith(string) compare with the
                            // current culture, while Contains compares ordinally.
                            return str1.StartsWith(str2);
                        case LanraVel.Common.Model.Enums.FormulaFunctions.ENDS_WITH:
                            return str1.EndsWith(str2);
                        case LanraVel.Common.Model.Enums.FormulaFunctions.CONTAINS:
                            return str1.Contains(str2);
                        default:
                            throw new NotSupportedException();
                    }
                default:
                    // Any FormulaFunctions member without a branch above ends here, even though
                    // parsing accepted its name.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Whether formula generates exception or Np representation is out of date if not re-evaluated post rendering
        /// </summary>
        /// <returns></returns>
        public bool IsPostFormRenderingFormula()
        {
            // Exactly the six tab-related functions, each of which takes a tab id as its first
            // argument.
            return Function == LanraVel.Common.Model.Enums.FormulaFunctions.IS_ACTIVE_ON_TAB || Function == LanraVel.Common.Model.Enums.FormulaFunctions.IS_VISIBLE_ON_TAB
                   || Function == LanraVel.Common.Model.Enums.FormulaFunctions.MODULES_OR || Function == LanraVel.Common.Model.Enums.FormulaFunctions.MODULES_AND
                   || Function == LanraVel.Common.Model.Enums.FormulaFunctions.CLEAN_ON_TAB || Function == LanraVel.Common.Model.Enums.FormulaFunctions.RULE_ON_TAB;
        }

        /// <summary>
        /// Get all (non formula) fields used in this formula
        /// </summary>
        /// <returns></returns>
        public List<SelvedexObjectFieldModel> GetAllFieldsArguments()
        {
            // Uses the parse-time Arguments, so fields reached only through a nested formula's
            // runtime result are not included.
            var lst = new List<SelvedexObjectFieldModel>();

            foreach (var arg in Arguments)
            {
                if (arg.Type == FormulaArgument.ArgumentType.ObservationField)
                {
                    lst.Add(arg.Field);
                }

                if (arg.Type == FormulaArgument.ArgumentType.Formula)
                {
                    // Descends into nested formulas and keeps duplicates. For example,
                    // ADD(f1;MUL(f1;f2)) yields f1, f1, f2.
                    lst.AddRange(arg.Formula.GetAllFieldsArguments());
                }
            }

            return lst;
        }

        public override string ToString()
        {
            // For diagnostics: the substituted expression, the source field's ids and the parsed
            // argument count.
            return $"{_expression} / SourceField: {SourceField.Id} / SourceFrfId: {SourceField.FormFieldDefinitionId} / Args: {Arguments.Count}";
        }

        // We need it to free the memory
        public void Dispose()
        {
            // After this line, AttachedObject and any Evaluate call throw NullReferenceException.
            SourceField = null;

            Arguments.ForEach(a =>
            {
                a.Dispose();
            });
            // The list is set to null after disposing its items, so a second Dispose call would
            // fail on ForEach.
            Arguments = null;


            EvaluateArguments.ForEach(a =>
            {
                a.Dispose();
            });
            // Entries passed through unchanged are the same instances held in Arguments, so they
            // reach Dispose from both lists.
            EvaluateArguments = null;
        }
    }
}

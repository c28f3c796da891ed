/*
 * Models one argument of a formula function as a constant (number, string, Guid or Boolean), an
 * observation field, or a nested formula, and reduces it to a plain object through GetValue. The
 * typed accessors and the decimal conversion build on that value. The extension class then uses
 * the values to write an argument into a field model, to compare two arguments and to test one for
 * emptiness. In the first two, the target is chosen by the runtime type of the value. Constants
 * live in private backing fields that a getter returns only when Type matches. Field arguments
 * read through Field, so Field must be set before they are read.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LanraVel.Common.Model.FormData;
using System.Linq;
using System.Collections.ObjectModel;

namespace LanraVel.Client.Common.Domain.Formula
{
    /// <summary>
    /// An argument to a function within a <see cref="FormulaExpression"/>.
    /// </summary>
    public class FormulaArgument : IDisposable
    {
        public enum ArgumentType
        {
            ObservationField,
            ConstantNumeric,
            ConstantString,
            ConstantGuid,
            ConstantBoolean,
            Formula,
            /// <summary>
            /// Alias with the same underlying value as ObservationField, so every switch case on
            /// ObservationField also matches arguments created as Field.
            /// </summary>
            Field = ObservationField,
        }

        /// <summary>
        /// Backing stores for constant values; each is returned by its getter only when Type is the
        /// matching constant type, otherwise the getter ignores it.
        /// </summary>
        private decimal? _valueNum = null;
        private string _valueStr = null;
        private bool _valueBl = false;
        private Guid? _valueId = null;

        /// <summary>
        /// The type of argument.
        /// </summary>
        public ArgumentType Type { get; private set; }

        /// <summary>
        /// The observation field model associated with the
        /// argument.
        /// </summary>
        public SelvedexObjectFieldModel Field { get; set; }

        /// <summary>
        /// The constant numeric value, if this argument does not use
        /// a field value.
        /// </summary>
        public decimal? ValueNum
        {
            get
            {
                // Field arguments defer to the field's numeric value and numeric constants return
                // the stored value; every other type, Formula included, reads as null.
                switch (Type)
                {
                    case ArgumentType.ObservationField:
                        return Field.ValueNum;
                    case ArgumentType.ConstantNumeric:
                        return _valueNum;
                }
                return null;
            }
            set
            {
                // Only numeric constants and formula arguments accept a value; any other type
                // throws.
                if (Type != ArgumentType.ConstantNumeric &&
                    Type != ArgumentType.Formula)
                    throw new Exception($"Cannot set ValueNum for formula argument {Type}");

                _valueNum = value;
            }
        }

        /// <summary>
        /// The constant string value, if this argument does not use
        /// a field value.
        /// </summary>
        public string ValueStr
        {
            get
            {
                switch (Type)
                {
                    case ArgumentType.ObservationField:
                        return Field.ValueStr;
                    case ArgumentType.ConstantString:
                        return _valueStr;
                }
                return null;
            }
            set
            {
                if (Type != ArgumentType.ConstantString &&
                    Type != ArgumentType.Formula)
                    throw new Exception($"Cannot set ValueStr for formula argument {Type}");

                _valueStr = value;
            }
        }

        /// <summary>
        /// The constant Boolean value, if this argument does not use
        /// a field value.
        /// </summary>
        public bool ValueBl
        {
            get
            {
                switch (Type)
                {
                    case ArgumentType.ObservationField:
                        // A field with no Boolean value reads as false rather than null.
                        return Field.ValueBl ?? false;
                    case ArgumentType.ConstantBoolean:
                        return _valueBl;
                }
                return false;
            }
            set
            {
                // Only Boolean constants accept a value here; unlike the other setters, a Formula
                // argument also throws.
                if (Type != ArgumentType.ConstantBoolean)
                    throw new Exception($"Cannot set ValueBl for formula argument {Type}");

                _valueBl = value;
            }
        }

        /// <summary>
        /// The constant Guid value, if this argument does not use
        /// a field value.
        /// </summary>
        public Guid? ValueId
        {
            get
            {
                switch (Type)
                {
                    case ArgumentType.ObservationField:
                        // For a field argument the Guid is the list item Id of the first entry in
                        // the field's Values; later entries are ignored.
                        return Field.Values.Select(f => f.ValueListItemId).FirstOrDefault();
                    case ArgumentType.ConstantGuid:
                        return _valueId;
                }
                return null;
            }
            set
            {
                if (Type != ArgumentType.ConstantGuid &&
                    Type != ArgumentType.Formula)
                    throw new Exception($"Cannot set ValueId for formula argument {Type}");

                _valueId = value;
            }
        }

        /// <summary>
        /// The nested <see cref="FormulaExpression"/> contained within
        /// this argument.
        /// </summary>
        public FormulaExpression Formula { get; set; }

        /// <summary>
        /// Initializes a new argument of the specified type.
        /// </summary>
        /// <param name="type">The type of argument.</param>
        public FormulaArgument(ArgumentType type)
        {
            // The type is fixed here because Type has a private setter, and it decides which
            // backing field and which branch every accessor uses.
            Type = type;
        }

        /// <summary>
        /// Retrieve the value of the argument.
        /// </summary>
        /// <returns>The value of the argument.</returns>
        public async Task<object> GetValue()
        {
            // Constants go through their typed accessors, field arguments return the field's own
            // value, and formula arguments evaluate the nested expression, so the result's runtime
            // type can be anything that expression produces.
            switch (Type)
            {
                case ArgumentType.ConstantNumeric:
                    return ValueNum;
                case ArgumentType.ConstantGuid:
                    return ValueId;
                case ArgumentType.ConstantString:
                    return ValueStr;
                case ArgumentType.ObservationField:
                    return Field.GetValue();
                case ArgumentType.Formula:
                    // ConfigureAwait(false) lets the continuation run without returning to the
                    // caller's synchronization context.
                    return await Formula.Evaluate().ConfigureAwait(false);
                case ArgumentType.ConstantBoolean:
                    return ValueBl;
            }

            // Reached only for a value outside the enum, since each defined type has a case above.
            return null;
        }

        /// <summary>
        /// Try to convert the argument to its decimal representation.
        /// </summary>
        /// <returns>The decimal representation or null.</returns>
        public async Task<decimal?> TryToGetDecimalValue()
        {
            // A boxed decimal is returned as is. A string is parsed, so "12.5" gives 12.5. A list
            // of list item values uses the Value text of its first item, so an item valued "3"
            // gives 3. Booleans, Guids, empty lists and unparsable text give null.
            var obs = await GetValue().ConfigureAwait(false);

            // A non-null decimal? boxes as a plain decimal, so numeric constants match this test;
            // a null ValueNum boxes to null and falls through to the final null.
            if (obs is decimal)
                return (decimal)obs;

            if (obs is string s &&
               decimal.TryParse(s, out var outDecimal))
                return outDecimal;

            if (obs is ObservableCollection<ListItemValueModel> oc &&
                decimal.TryParse(oc.FirstOrDefault()?.ListItem?.Value, out var outDecimal2))
                return outDecimal2;
            
            return null;
        }

        /// <summary>
        /// Convert a list of arguments to their decimal representation.
        /// </summary>
        /// <param name="arguments">List of arguments to convert.</param>
        /// <returns>The decimal representations of each argument or null.</returns>
        public static async Task<List<decimal?>> ToDecimal(List<FormulaArgument> arguments)
        {
            // Arguments are awaited one after another, and the result keeps the same count and
            // order as the input, with null wherever conversion failed.
            var values = new List<decimal?>();

            foreach (var item in arguments)
                values.Add(await item.TryToGetDecimalValue());

            return values;
        }

        public void Dispose()
        {
            // Only the field reference is released; a field argument read after this has no field
            // to read from.
            Field = null;
        }
    }

    public static class FormulaArgumentExtension
    {
        /// <summary>
        /// Field arguments are copied field to field through SetValueFromField. Every other
        /// argument is evaluated first, and the runtime type of the result chooses which property
        /// of the field model receives it.
        /// </summary>
        public static async Task SetValueFromFormulaArgument(this SelvedexObjectFieldModel fieldModel, FormulaArgument formulaArg, string languageCode = null)
        {
            if (formulaArg.Type == FormulaArgument.ArgumentType.ObservationField)
            {
                fieldModel.SetValueFromField(formulaArg.Field, languageCode);
                return;
            }

            var obs = await formulaArg.GetValue().ConfigureAwait(false);

            switch (obs)
            {
                case bool b:
                    fieldModel.ValueBl = b;
                    break;
                case decimal d:
                    fieldModel.ValueNum = d;
                    break;
                case DateTimeOffset dto:
                    fieldModel.ValueDtOffset = dto;
                    break;
                default:
                    {
                        // A null result clears every kind of value the model holds, so no earlier
                        // answer survives.
                        if (obs == null)
                        {
                            fieldModel.ValueBl = null;
                            fieldModel.ValueNum = null;
                            fieldModel.ValueDtOffset = null;
                            fieldModel.ValueStr = null;
                            if (fieldModel.Values.Count > 0)
                                fieldModel.Values.Clear();
                        }
                        else if (obs is Guid guid)
                        {
                            if (fieldModel.Values.Count > 0)
                                fieldModel.Values.Clear();

                            // The Guid is looked up among the definition's list items; an unknown
                            // Id leaves the field with no values, since they were cleared just
                            // above.
                            var item = fieldModel.FormFieldDefinition.List.Items.FirstOrDefault(i => i.Id == guid);
                            if (item != null)
                                fieldModel.AddNewValue(ListItemValueModel.NewListItemValue(item));
                        }
                        else if (obs is ListItemValueModel livm)
                        {
                            if (fieldModel.Values.Count > 0)
                                fieldModel.Values.Clear();

                            // Matching tries the list item Id first, then the item's Value text,
                            // then its Code. Each fallback runs only when the earlier lookup found
                            // nothing, and it is skipped when its key is empty.
                            var itemToAdd = fieldModel.FormFieldDefinition.List.Items
                                .FirstOrDefault(i => i.Id == livm.ValueListItemId);

                            if (itemToAdd != null)
                            {
                                fieldModel.AddNewValue(ListItemValueModel.NewListItemValue(itemToAdd));
                            }
                            else if (livm.ListItem != null)
                            {
                                // An empty Value skips the lookup, so an empty string cannot match
                                // a definition item whose Value is also empty.
                                var itemByValue = string.IsNullOrEmpty(livm.ListItem.Value)
                                    ? null
                                    : fieldModel.FormFieldDefinition.List.Items.FirstOrDefault(i =>
                                        i.Value == livm.ListItem.Value);

                                if (itemByValue != null)
                                {
                                    fieldModel.AddNewValue(ListItemValueModel.NewListItemValue(itemByValue));
                                }
                                else if (!string.IsNullOrEmpty(livm.ListItem.Code))
                                {
                                    var itemByCode = fieldModel.FormFieldDefinition.List.Items.FirstOrDefault(i =>
                                        i.Code == livm.ListItem.Code);

                                    if (itemByCode != null)
                                        fieldModel.AddNewValue(ListItemValueModel.NewListItemValue(itemByCode));
                                }
                            }

                        }
                        else if (obs is IList<ListItemValueModel> ilivms)
                        {
                            if (fieldModel.Values.Count > 0)
                                fieldModel.Values.Clear();

                            // enumerate the existing answers and add to field
                            foreach (var li in ilivms)
                            {
                                // Each entry is matched by Id against the definition's items;
                                // entries with no match are dropped, so the field can end up with
                                // fewer values than the source list.
                                var item = fieldModel.FormFieldDefinition.List.Items.FirstOrDefault(i =>
                                    i.Id == li.ValueListItemId);

                                if(item != null)
                                    fieldModel.AddNewValue(ListItemValueModel.NewListItemValue(item));
                            }
                        }
                        else
                        {
                            // Any other type, strings included, is stored as its string form.
                            fieldModel.ValueStr = obs.ToString();
                        }

                        break;
                    }
            }
        }

        // Returns a value indicating relative order
        public static async Task<int> CompareTo(this FormulaArgument arg1, FormulaArgument arg2)
        {
            // Both sides are evaluated, then the runtime type of the first value picks the rule.
            // Most rules return only 0 for equal or -1 for a mismatch, while decimals,
            // DateTimeOffsets and the string fallback give a real ordering. The result depends on
            // argument order: decimal 5 against string "5" gives -1, but string "5" against
            // decimal 5 falls to the string rule and gives 0.
            var value1 = await arg1.GetValue().ConfigureAwait(false);
            var obj = await arg2.GetValue().ConfigureAwait(false);

            switch (value1)
            {
                case null:
                    // A null first value equals a second value that is null or whose string form
                    // is empty; anything else gives -1.
                    return string.IsNullOrEmpty(obj != null ? obj.ToString() : null) ? 0 : -1;
                case bool b:
                    {
                        switch (obj)
                        {
                            case bool bval:
                                return b.Equals(bval) ? 0 : -1;
                            case decimal dval:
                                // The decimal is truncated before the test, so 1.7 counts as true
                                // while 0 and 2 count as false; for example, false against 0 gives
                                // 0.
                                return (int)dval == 1 ?
                                    (b ? 0 : -1) : // 1=true;all other values=false
                                    (b ? -1 : 0);
                        }

                        // Other values match true only when their lowercase string form is "true";
                        // a null second value counts as false.
                        var value2 = obj?.ToString()?.ToLower();
                        return value2 == "true" ? 
                            (b ? 0 : -1) : // 1=true;all other values=false
                            (b ? -1 : 0);
                    }
                case decimal d:
                    // A decimal is ordered only against another decimal; any other type, numeric
                    // strings included, gives -1.
                    return obj is decimal o ? d.CompareTo(o) : -1;
                case DateTimeOffset dto:
                    return obj is DateTimeOffset dtoOff ? dto.CompareTo(dtoOff) : -1;
                case Guid id:
                    {
                        switch (obj)
                        {
                            case Guid g:
                                return id == g ? 0 : -1;
                            case ListItemValueModel livmArg2:
                                return livmArg2.ValueListItemId == id ? 0 : -1;
                            case IList<ListItemValueModel> livms:
                                // Against a list this is a membership test, so one matching Id
                                // anywhere in the list counts as equal.
                                return livms.Any(i => i.ValueListItemId == id) ? 0 : -1;
                            default:
                                {
                                    var value2 = obj != null ? obj.ToString()?.ToLower() : null;
                                    // Guid.ToString() yields lowercase hex digits, so lowercasing
                                    // the other value lets an uppercase Guid string match.
                                    return value2 == id.ToString() ? 0 : -1;
                                }
                        }
                    }
                case ListItemValueModel livmArg1:
                    {
                        switch (obj)
                        {
                            case Guid g:
                                return livmArg1.ValueListItemId == g ? 0 : -1;
                            case ListItemValueModel livmArg2:
                                return livmArg1.ValueListItemId == livmArg2.ValueListItemId ? 0 : -1;
                            case IList<ListItemValueModel> livms:
                                return livms.Any(i => i.ValueListItemId == livmArg1.ValueListItemId) ? 0 : -1;
                            default:
                                return -1;
                        }
                    }
                case IList<ListItemValueModel> list1:
                    {
                        switch (obj)
                        {
                            case Guid g:
                                return list1.Any(li => li.ValueListItemId == g) ? 0 : -1;
                            case ListItemValueModel livmArg2:
                                return list1.Any(li => li.ValueListItemId == livmArg2.ValueListItemId) ? 0 : -1;
                            case IList<ListItemValueModel> livms:
                                // Equal only when both lists hold the same set of Ids, in any
                                // order.
                                return list1.All(i => livms.Any(i2 => i.ValueListItemId == i2.ValueListItemId)) &&
                                       livms.All(i2 => list1.Any(i => i.ValueListItemId == i2.ValueListItemId)) ? 0 : -1;
                            default:
                                return -1;
                        }
                    }
                default:
                    {
                        // Case-insensitive ordinal comparison of the string forms; unlike the
                        // branches above, it can return any negative or positive number, not only
                        // -1.
                        return string.Compare(
                            value1?.ToString(),
                            obj != null ? obj.ToString() : null,
                            StringComparison.OrdinalIgnoreCase);

                    }
            }
        }

        /// <summary>
        /// An argument counts as null when its value is null, an empty list of list item values, or
        /// anything whose string form is empty. A false Boolean ("False") and a zero decimal ("0")
        /// are not null.
        /// </summary>
        public static async Task<bool> IsNull(this FormulaArgument arg1)
        {
            var obj = await arg1.GetValue().ConfigureAwait(false);

            if (obj == null)
                return true;

            switch (obj)
            {
                case IList<ListItemValueModel> value1:
                    return value1.Count <= 0;
                default:
                    var value2 = obj != null ? obj.ToString() : null;
                    return string.IsNullOrEmpty(value2);
            }
        }
    }
}

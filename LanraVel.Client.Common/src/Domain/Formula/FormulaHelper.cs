/*
 * Evaluates the built-in functions of form formulas: decimal arithmetic, lookups and selection of
 * list items by columns of ';'-separated values, formatting an object's position in a coordinate
 * system, comparisons and conditions on fields, reading and writing fields of parent objects, and
 * building strings. Every function receives unevaluated FormulaArgument objects and resolves them
 * itself through GetValue, TryToGetDecimalValue or FormulaArgument.ToDecimal, so arguments are
 * evaluated in the order of the awaits. Missing or unusable input generally gives null, while a
 * badly configured column index or parameter throws FormulaException. String.Concat is the common
 * way to turn an argument into text: String.GetValue, Replace, Concat_Btn and the list lookups all
 * go through it. Apart from the FormDataManager and UserManager singletons and the IoC container,
 * the helpers keep no state of their own.
 */
using Microsoft.AppCenter.Crashes;
using LanraVel.Client.Common.Domain;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Domain.Manager.Data;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Services.Interfaces;
using LanraVel.Client.Common.Tools.Helpers;
using static LanraVel.Client.Common.Tools.Messages.Message;
using static LanraVel.Client.Common.Tools.Messages.MessageHelper;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition.List;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Unit.Common.Enum;
using Unit.Common.Model.Map.Shapes;
using Unit.Common.Tools.Map.Coordinates;
using Xamarin.Essentials;

namespace LanraVel.Client.Common.Domain.Formula
{
    /// <summary>
    /// Static entry point grouping the formula functions into nested classes by domain; no instance
    /// is ever created, and each nested method is independent except where it calls
    /// String.Concat/GetValue or List.GetListItemValue/IsSelected.
    /// </summary>
    public static class FormulaHelper
    {
        /// <summary>
        /// Read on each access from the current UI culture, so it follows a culture change at run
        /// time; for example "." under en-US and "," under fr-CH.
        /// </summary>
        public static string NumberDecimalSeparator => CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator;

        /// <summary>
        /// Numeric functions; each converts its arguments to nullable decimals and uses null as the
        /// "no result" value instead of throwing.
        /// </summary>
        public static class Math
        {
            /// <summary>
            /// Multiplies all arguments; needs at least two and every one of them must convert to a
            /// number, otherwise the result is null.
            /// </summary>
            public static async Task<decimal?> Mul(List<FormulaArgument> arguments)
            {
                // Neutral element of multiplication, used as the seed of the running product on
                // the first non-null value.
                const int operationType = 1;

                if (arguments == null ||
                    arguments.Count == 0)
                {
                    return null;
                }

                // Converts every argument in one call; the list is then checked for nulls before
                // any multiplication.
                var decimals = await FormulaArgument.ToDecimal(arguments);

                // Any null value => result is null
                if (decimals.Any(v => v == null))
                {
                    return null;
                }

                // After the null check every entry is non-null, so this counter ends equal to the
                // number of converted values and only rejects a single-argument product.
                int totalNotNull = 0;
                decimal? result = null;
                foreach (var value in decimals)
                {
                    if (value != null)
                    {
                        totalNotNull++;
                        // Example: values 2, 3 and 4 give 1*2 = 2, then 6, then 24.
                        result = (result ?? operationType) * value.Value;
                    }
                }

                // A product of one factor is not accepted: Mul(5) returns null rather than 5.
                if (totalNotNull < 2)
                {
                    return null;
                }

                return result;
            }

            /// <summary>
            /// Divides the converted first argument by the converted second one; there is no null
            /// check on the arguments themselves, only on their decimal values.
            /// </summary>
            public static async Task<decimal?> Div(FormulaArgument value, FormulaArgument dividend)
            {
                var decimalValue = await value.TryToGetDecimalValue();
                var decimalDividend = await dividend.TryToGetDecimalValue();

                // Any null value => result is null
                if (decimalValue == null ||
                    decimalDividend == null ||
                    decimalDividend.Value == 0)
                {
                    return null;
                }

                // Example: 7 and 2 give 3.5, since decimal division keeps the fraction.
                return decimalValue.Value / decimalDividend.Value;
            }

            /// <summary>
            /// Sums the arguments, skipping those that do not convert; unlike Mul, a single
            /// argument is accepted and one null does not cancel the sum.
            /// </summary>
            public static async Task<decimal?> Add(List<FormulaArgument> arguments)
            {
                if (arguments == null ||
                    arguments.Count == 0)
                {
                    return null;
                }

                var decimals = await FormulaArgument.ToDecimal(arguments);

                // Only reached if the conversion returns an empty list for a non-empty argument
                // list.
                if (decimals.Count == 0)
                {
                    return null;
                }

                decimal? result = null;
                foreach (var value in decimals)
                {
                    if (value != null)
                    {
                        // The result stays null until the first real value, so an all-null input
                        // returns null instead of 0; example 5, null, 2 gives 7.
                        result = (result ?? 0) + value.Value;
                    }
                }

                return result;
            }

            /// <summary>
            /// Subtracts every following argument from the first; at least two arguments are
            /// required.
            /// </summary>
            public static async Task<decimal?> Sub(List<FormulaArgument> arguments)
            {
                if (arguments == null ||
                    arguments.Count < 2)
                {
                    return null;
                }

                var decimals = await FormulaArgument.ToDecimal(arguments);

                // The minuend must be a number, otherwise nothing can be computed; this and the
                // loop below index the converted list by position, so it relies on one entry per
                // argument.
                if (decimals[0] == null)
                {
                    return null;
                }

                decimal result = decimals[0].Value;
                for (int i = 1; i < decimals.Count; i++)
                {
                    // Null subtrahends are ignored rather than making the result null: 10, null, 3
                    // gives 7.
                    if (decimals[i] != null)
                    {
                        result -= decimals[i].Value;
                    }
                }

                return result;
            }

            /// <summary>
            /// Largest converted value among at least two arguments; nulls are skipped and an
            /// all-null input returns null.
            /// </summary>
            public static async Task<decimal?> Max(List<FormulaArgument> arguments)
            {
                if (arguments == null ||
                    arguments.Count < 2)
                {
                    return null;
                }

                var decimals = await FormulaArgument.ToDecimal(arguments);

                decimal? result = null;
                foreach (var value in decimals)
                {
                    if (value != null)
                    {
                        // The first non-null value initialises the result; example null, 4, 9, 2
                        // gives 4 then 9 and stays 9.
                        result = result == null ? value : System.Math.Max(result.Value, value.Value);
                    }
                }

                return result;
            }

            /// <summary>
            /// Smallest converted value among at least two arguments, with the same null handling
            /// as Max.
            /// </summary>
            public static async Task<decimal?> Min(List<FormulaArgument> arguments)
            {
                if (arguments == null ||
                    arguments.Count < 2)
                {
                    return null;
                }

                var decimals = await FormulaArgument.ToDecimal(arguments);

                decimal? result = null;
                foreach (var value in decimals)
                {
                    if (value != null)
                    {
                        // Example null, 4, 9, 2 gives 4, stays 4, then 2.
                        result = result == null ? value : System.Math.Min(result.Value, value.Value);
                    }
                }

                return result;
            }

            /// <summary>
            /// Absolute value of one argument; a null argument or a value that does not convert
            /// gives null. Example -3.5 gives 3.5.
            /// </summary>
            public static async Task<decimal?> Abs(FormulaArgument argument)
            {
                if (argument == null)
                {
                    return null;
                }

                var decimalValue = await argument.TryToGetDecimalValue();
                return decimalValue != null ? System.Math.Abs(decimalValue.Value) : (decimal?)null;
            }

            /// <summary>
            /// Clamps a value between limits; arguments are taken by position as maximum, minimum,
            /// value and an optional fourth fallback used when the value is missing.
            /// </summary>
            public static async Task<decimal?> LimitMaxMin(List<FormulaArgument> arguments)
            {
                if (arguments == null ||
                    (arguments.Count != 3 &&
                    arguments.Count != 4))
                {
                    return null;
                }

                var decimals = await FormulaArgument.ToDecimal(arguments);

                // Both limits are mandatory; a missing limit makes the whole result null, even
                // when the value is present.
                if (decimals[0] == null ||
                    decimals[1] == null)
                {
                    return null;
                }
                decimal argMax = decimals[0].Value;
                decimal argMin = decimals[1].Value;
                // The value itself may be null; that case is handled by the fallback below rather
                // than returning null straight away.
                decimal? currentValue = decimals[2];

                if (currentValue == null)
                {
                    // The fallback is re-read from the original argument, not from the converted
                    // list, and is returned unclamped; with only three arguments the result is
                    // null.
                    return arguments.Count == 4 && arguments[3] != null
                        ? await arguments[3].TryToGetDecimalValue()
                        : null;
                }

                // Example with maximum 10 and minimum 0: 15 gives 10, -3 gives 0 and 4 stays 4.
                // The limits are not checked against each other, so if the maximum is below the
                // minimum the maximum test wins.
                if (currentValue.Value > argMax)
                {
                    return argMax;
                }
                else if (currentValue.Value < argMin)
                {
                    return argMin;
                }

                return currentValue.Value;
            }
        }

        /// <summary>
        /// Functions on list-choice fields; list items carry a Value that may hold several columns
        /// separated by ';'.
        /// </summary>
        public static class List
        {
            public static bool IsSelected(SelvedexObjectFieldModel selvedexObjField, Guid listItemId)
            {
                // True when any stored value of the field references the given list item id; a
                // field with no values gives false.
                return selvedexObjField.Values.Any(l => l.ValueListItemId == listItemId);
            }

            /// <summary>
            /// Returns the item name in the requested language for the selected id, or null when
            /// nothing is selected or the id is not in the field's list definition.
            /// </summary>
            public static object GetListItemText(SelvedexObjectFieldModel field, Guid? selectedListItemId, string languageCode)
            {
                if (!selectedListItemId.HasValue)
                {
                    return null;
                }

                var res = field.FormFieldDefinition.List.Items.Where(li => li.Id == selectedListItemId).Select(li => li.GetName(languageCode));

                return res.FirstOrDefault();
            }

            /// <summary>
            /// Looks up the selected item's Value; with the default column index of -1 the whole
            /// Value is returned, otherwise one ';'-separated column.
            /// </summary>
            public static string GetListItemValue(SelvedexObjectFieldModel field, Guid? selectedListItemId, int columnIndex = -1)
            {
                if (!selectedListItemId.HasValue)
                {
                    return null;
                }

                var res = field.FormFieldDefinition.List.Items.Where(li => li.Id == selectedListItemId).Select(li => li.Value);
                var resStr = res.FirstOrDefault();

                // A negative index, or an item without a Value, skips the split and returns the
                // raw result unchanged.
                if (resStr == null || columnIndex < 0)
                {
                    return resStr;
                }

                // Example: Value "A;B;C" with columnIndex 1 gives "B"; columnIndex 3 reaches the
                // throw below because only three columns exist.
                var arr = resStr.Split(';');
                if (arr == null || columnIndex >= arr.Length)
                {
                    throw new FormulaException("ColumnIndex out of array values", new object[] { selectedListItemId, columnIndex });
                }

                return arr[columnIndex];
            }

            /// <summary>
            /// Finds a list item by its Code instead of its id and returns its Value or one column
            /// of it; the code and index come from formula arguments.
            /// </summary>
            public static async Task<string> GetListItemValueByCodeAndIndex(SelvedexObjectFieldModel listField, FormulaArgument codeArgument, FormulaArgument indexArgument, string languageCode)
            {
                // The code argument is turned into text through String.GetValue, so a list field
                // argument yields its selected item names.
                string code = await FormulaHelper.String.GetValue(codeArgument, languageCode);
                if (code == null)
                {
                    return null;
                }

                int colIndex = -1;
                if (indexArgument != null)
                {
                    // An index argument that is present but does not convert makes the whole
                    // result null; an absent index argument means the whole Value.
                    var decimalValue = await indexArgument.TryToGetDecimalValue();
                    if (decimalValue == null)
                    {
                        return null;
                    }
                    // The decimal is truncated toward zero by the cast: 1.9 selects column 1.
                    colIndex = (int)decimalValue.Value;
                }

                // The first item whose Code matches exactly (case-sensitive) is used; an item with
                // an empty Value counts as not found.
                var item = listField.FormFieldDefinition.List.Items.FirstOrDefault(i => i.Code == code);
                if (item == null ||
                    string.IsNullOrEmpty(item.Value))
                {
                    return null;
                }

                if (colIndex == -1)
                {
                    return item.Value;
                }

                // Example: Value "10;20" with index 1 gives "20"; index 2 throws.
                string[] values = item.Value.Split(';');
                if (colIndex >= values.Length)
                {
                    throw new FormulaException("GetListItemValueByCodeAndIndex: ColumnIndex out of array values", new object[] { item.Value, colIndex });
                }

                return values[colIndex];
            }

            /// <summary>
            /// Selects in the target list the item whose Value, or one column of it, equals a value
            /// read from the search field; one index is applied to both sides.
            /// </summary>
            [Obsolete("Use SetListItemByValueV2 instead")]
            public static async Task<ListItemModel> SetListItemByValue(SelvedexObjectFieldModel targetField, SelvedexObjectFieldModel searchField, FormulaArgument searchColumnIndexArg, string languageCode)
            {
                string indexColumn = await FormulaHelper.String.GetValue(searchColumnIndexArg, languageCode);
                // The index arrives as text; an empty text means no column, anything else goes
                // through int.Parse and throws FormatException if it is not an integer.
                int searchColumnIndex = string.IsNullOrEmpty(indexColumn) ? -1 : int.Parse(indexColumn);

                var searchValue = searchField.GetValue();
                if (searchValue == null)
                {
                    return null;
                }

                string searchValueStr;
                // When the search field holds list values, its first selected item is split into
                // columns and a column index is required.
                if (searchValue is ObservableCollection<ListItemValueModel> collection)
                {
                    if (collection.Count == 0)
                    {
                        return null;
                    }

                    if (searchColumnIndex < 0)
                    {
                        throw new FormulaException($"Bad columnIndex ({searchColumnIndex})");
                    }

                    // Splits the first selected item's Value; a selection without a list item or
                    // without a Value ends with null.
                    string[] splitValue = searchField.Values.First().ListItem?.Value?.Split(';');
                    if (splitValue == null)
                    {
                        return null;
                    }

                    if (splitValue.Length <= searchColumnIndex)
                    {
                        throw new FormulaException("ColumnIndex out of array values", new object[] { searchField.FormFieldDefinitionId, searchColumnIndex });
                    }

                    searchValueStr = splitValue[searchColumnIndex];
                }
                else
                {
                    // For any other field value its text form is compared directly.
                    searchValueStr = searchValue.ToString();
                }

                if (searchColumnIndex > -1)
                {
                    // Before matching, every target item with a Value must have enough columns;
                    // one short item makes the whole call throw, even if another item would match.
                    var notValidItem = targetField.FormFieldDefinition.List.Items.FirstOrDefault(i => i.Value != null && i.Value.Split(';').Length <= searchColumnIndex);
                    if (notValidItem != null)
                    {
                        throw new FormulaException($"ColumnIndex {searchColumnIndex} out of array values with ListItem {notValidItem.Id} ({notValidItem.Value.Split(';').Length} columns)", new object[] { searchField.FormFieldDefinitionId });
                    }

                    // Matches in the list's own order, without sorting by Order as V2 does; items
                    // with a null Value are skipped by the null-conditional split.
                    return targetField.FormFieldDefinition.List.Items.FirstOrDefault(i => i.Value?.Split(';')[searchColumnIndex] == searchValueStr);
                }

                return targetField.FormFieldDefinition.List.Items.FirstOrDefault(i => i.Value == searchValueStr);
            }

            /// <summary>
            /// Selects in the target list the item matching a value read from the search field,
            /// with separate column indexes for the search side and the target side; a missing or
            /// non-numeric index argument means the whole Value.
            /// </summary>
            public static async Task<ListItemModel> SetListItemByValueV2(SelvedexObjectFieldModel targetField, SelvedexObjectFieldModel searchField, FormulaArgument searchFieldColumnIndexArg, FormulaArgument targetFieldColumnIndexArg)
            {
                int searchFieldColumnIndex = -1;
                if (searchFieldColumnIndexArg != null)
                {
                    // A null decimal is replaced by -1 before the cast, so an index argument that
                    // does not convert behaves like an absent one.
                    searchFieldColumnIndex = (int)(await searchFieldColumnIndexArg.TryToGetDecimalValue() ?? -1);
                }

                int targetFieldColumnIndex = -1;
                if (targetFieldColumnIndexArg != null)
                {
                    targetFieldColumnIndex = (int)(await targetFieldColumnIndexArg.TryToGetDecimalValue() ?? -1);
                }

                // Getting the value to select
                var searchValue = searchField.GetValue();
                if (searchValue == null)
                {
                    return null;
                }

                string valueToSelect;
                // For a list field the first stored value's item Value is used; a free-text entry
                // without a list item leaves null and ends the search below.
                if (searchValue is ObservableCollection<ListItemValueModel> collection)
                {
                    if (collection.Count == 0)
                    {
                        return null;
                    }

                    var searchFieldValue = collection.First();
                    valueToSelect = searchFieldValue.ListItem?.Value;
                }
                else
                {
                    valueToSelect = searchValue.ToString();
                }

                if (valueToSelect == null)
                {
                    return null;
                }

                // Getting the the list item value on the selected column, if precised
                if (searchFieldColumnIndex > -1)
                {
                    // Example: search item Value "12;Red" with search index 1 gives "Red".
                    var splitValueSearchField = valueToSelect.Split(';');
                    if (searchFieldColumnIndex >= splitValueSearchField.Length)
                    {
                        throw new FormulaException("ColumnIndex out of array values", new object[] { searchField.FormFieldDefinitionId, searchFieldColumnIndex });
                    }

                    valueToSelect = splitValueSearchField[searchFieldColumnIndex];
                }

                // Getting the list value to select
                if (targetFieldColumnIndex > -1)
                {
                    // Same guard as in the obsolete version: any target item with a Value but too
                    // few columns throws before a match is tried.
                    var notValidItem = targetField.FormFieldDefinition.List.Items.FirstOrDefault(i => i.Value != null && i.Value.Split(';').Length <= targetFieldColumnIndex);
                    if (notValidItem != null)
                    {
                        throw new FormulaException($"ColumnIndex {targetFieldColumnIndex} out of array values with ListItem {notValidItem.Id} ({notValidItem.Value.Split(';').Length} columns)", new object[] { searchField.FormFieldDefinitionId });
                    }

                    // Continuing the example, target index 0 returns the lowest-Order item whose
                    // first column is "Red"; items with a null Value compare as null and never
                    // match a non-null value.
                    return targetField.FormFieldDefinition.List.Items.OrderBy(i => i.Order).FirstOrDefault(i => i.Value?.Split(';')[targetFieldColumnIndex] == valueToSelect);
                }

                // Without a target column the whole Value must match exactly, again taking the
                // lowest Order first.
                return targetField.FormFieldDefinition.List.Items.OrderBy(i => i.Order).FirstOrDefault(i => i.Value == valueToSelect);
            }

            /// <summary>
            /// Selects the target list item whose Code equals the searched value; unlike the
            /// value-based versions, the search side is a formula argument evaluated through
            /// GetValue.
            /// </summary>
            public static async Task<ListItemModel> SetListItemByCode(SelvedexObjectFieldModel targetField, FormulaArgument searchField)
            {
                var searchValue = await searchField.GetValue();
                if (searchValue == null)
                {
                    return null;
                }

                string codeToSelect = string.Empty;
                if (searchValue is ObservableCollection<ListItemValueModel> collection)
                {
                    if (collection.Count == 0)
                    {
                        return null;
                    }

                    var searchFieldValue = collection.First();
                    // From a list value the selected item's Code is taken, not its Value or name.
                    codeToSelect = searchFieldValue.ListItem?.Code;
                }
                else
                {
                    codeToSelect = searchValue.ToString();
                }

                // An empty or missing code selects nothing, rather than matching an item whose
                // Code is empty.
                if (string.IsNullOrEmpty(codeToSelect))
                {
                    return null;
                }

                // First item in list order whose Code matches exactly (case-sensitive); null when
                // none does.
                return targetField.FormFieldDefinition.List.Items.FirstOrDefault(i => i.Code == codeToSelect);
            }
        }

        /// <summary>
        /// Position functions; coordinates come from the object as WGS84 longitude and latitude and
        /// are converted to the requested system before formatting.
        /// </summary>
        public static class Map
        {
            /// <summary>
            /// Formats the object's position in the coordinate system of its form definition; an
            /// empty or null param gives the full text, "x" gives the first axis (Longitude) and
            /// "y" the second (Latitude), compared without regard to case.
            /// </summary>
            public static string GetPosition(SelvedexObjectModel selvedexObject, string param)
            {
                var objCoor = selvedexObject.GetCoordinates();
                if (objCoor == null)
                {
                    // An object without coordinates yields an empty string, not null and not an
                    // exception.
                    return string.Empty;
                }

                switch (selvedexObject.FormDefinition.WktEpsgSystem)
                {
                    case Epsg.SwitzLv95:
                        var wgsCoor = Lv95CoordinatesHelper.Wgs84ToLv95(objCoor.Longitude, objCoor.Latitude);
                        if (string.IsNullOrEmpty(param))
                        {
                            return MapCoordinatesHelper.CoordinatesToString(wgsCoor, Epsg.SwitzLv95, false);
                        }
                        else if (param.ToLower() == "x")
                        {
                            // N0 rounds to whole units and adds the current culture's group
                            // separators, so the text depends on the device culture.
                            return wgsCoor.Longitude.ToString("N0");
                        }
                        else if (param.ToLower() == "y")
                        {
                            return wgsCoor.Latitude.ToString("N0");
                        }
                        // Reached only for a param other than empty, x or y; breaking out of the
                        // switch falls through to the exception below.
                        break;

                    case Epsg.Lambert93:
                        var lambert93Coor = Lambert93CoordinatesHelper.Wgs84ToLambert93(objCoor.Longitude, objCoor.Latitude);
                        if (string.IsNullOrEmpty(param))
                        {
                            return MapCoordinatesHelper.CoordinatesToString(lambert93Coor, Epsg.Lambert93, false);
                        }
                        else if (param.ToLower() == "x")
                        {
                            return lambert93Coor.Longitude.ToString("N0");
                        }
                        else if (param.ToLower() == "y")
                        {
                            return lambert93Coor.Latitude.ToString("N0");
                        }
                        break;

                    default:
                        if (string.IsNullOrEmpty(param))
                        {
                            return MapCoordinatesHelper.CoordinatesToString(objCoor);
                        }
                        else if (param.ToLower() == "x")
                        {
                            // Unconverted coordinates are given with five decimals instead of
                            // being rounded to whole units.
                            return objCoor.Longitude.ToString("N5");
                        }
                        else if (param.ToLower() == "y")
                        {
                            return objCoor.Latitude.ToString("N5");
                        }
                        break;
                }

                throw new FormulaException("Incorrect parameter (only null, x or y are supported)", new object[] { param });
            }

            /// <summary>
            /// Same formatting as the SwitzLv95 case of GetPosition, but always converts, whatever
            /// system the form definition names.
            /// </summary>
            public static string GetLv95Position(SelvedexObjectModel selvedexObject, string param)
            {
                var objCoor = selvedexObject.GetCoordinates();
                if (objCoor == null)
                {
                    return string.Empty;
                }

                var wgsCoor = Lv95CoordinatesHelper.Wgs84ToLv95(objCoor.Longitude, objCoor.Latitude);
                if (string.IsNullOrEmpty(param))
                {
                    return MapCoordinatesHelper.CoordinatesToString(wgsCoor, Epsg.SwitzLv95, false);
                }
                else if (param.ToLower() == "x")
                {
                    return wgsCoor.Longitude.ToString("N0");
                }
                else if (param.ToLower() == "y")
                {
                    return wgsCoor.Latitude.ToString("N0");
                }

                throw new FormulaException("Incorrect parameter (only null, x or y are supported)", new object[] { param });
            }

            /// <summary>
            /// Same formatting as the Lambert93 case of GetPosition, but always converts, whatever
            /// system the form definition names.
            /// </summary>
            public static string GetLambert93Position(SelvedexObjectModel selvedexObject, string param)
            {
                var objCoor = selvedexObject.GetCoordinates();
                if (objCoor == null)
                {
                    return string.Empty;
                }

                var lambert93Coor = Lambert93CoordinatesHelper.Wgs84ToLambert93(objCoor.Longitude, objCoor.Latitude);
                if (string.IsNullOrEmpty(param))
                {
                    return MapCoordinatesHelper.CoordinatesToString(lambert93Coor, Epsg.Lambert93, false);
                }
                else if (param.ToLower() == "x")
                {
                    return lambert93Coor.Longitude.ToString("N0");
                }
                else if (param.ToLower() == "y")
                {
                    return lambert93Coor.Latitude.ToString("N0");
                }

                throw new FormulaException("Incorrect parameter (only null, x or y are supported)", new object[] { param });
            }

            /// <summary>
            /// Absolute difference of the two Distanz values, so the order of the arguments does
            /// not matter; either model or either value missing gives null. Example 120.5 and 80
            /// give 40.5.
            /// </summary>
            public static decimal? GetDistance(BezugspunktModel bp1, BezugspunktModel bp2)
            {
                if (bp1 == null ||
                    bp2 == null ||
                    bp1.Distanz == null ||
                    bp2.Distanz == null)
                {
                    return null;
                }

                return System.Math.Abs(bp1.Distanz.Value - bp2.Distanz.Value);
            }

            /// <summary>
            /// Asks the IGoogleService resolved from the IoC container for the elevation at the
            /// point; each call resolves the service and performs one request.
            /// </summary>
            public static async Task<decimal?> GetElevation(double latitude, double longitude)
            {
                var googleService = IoCHelper.Instance.GetInstance<IGoogleService>();
                double? elevation = await googleService.GetElevationAsync(latitude, longitude);
                // A null answer stays null; otherwise the double is converted to decimal.
                return elevation == null ? (decimal?)null : (decimal)elevation;
            }
        }

        /// <summary>
        /// Miscellaneous formula functions that read or change fields, parent objects and user
        /// data.
        /// </summary>
        public static class Others
        {
            /// <summary>
            /// Returns the Mail of the user currently held by the UserManager singleton.
            /// </summary>
            public static string GetUserMail()
            {
                return UserManager.Instance.MyUser.Mail;
            }

            /// <summary>
            /// Decides whether the first argument matches the second; how the match is made depends
            /// on the first argument's type and then on its field's type.
            /// </summary>
            public static async Task<bool> Equals(SelvedexObjectModel selvedexObject, FormulaArgument sourceValue, FormulaArgument valueToMatch, FormulaFunctions function)
            {
                // Two constant booleans are compared directly; a null value counts as false
                // through GetValueOrDefault.
                if (sourceValue.Type == FormulaArgument.ArgumentType.ConstantBoolean)
                {
                    // GetBooleanValue(true/false, true/false)
                    bool sourceBl = ((bool?)await sourceValue.GetValue()).GetValueOrDefault();
                    bool valueBl = ((bool?)await valueToMatch.GetValue()).GetValueOrDefault();
                    return sourceBl == valueBl;
                }

                // Apart from the boolean case the first argument must be a field or a formula,
                // because the branches below read its Field definition.
                if (sourceValue.Type != FormulaArgument.ArgumentType.Field && sourceValue.Type != FormulaArgument.ArgumentType.Formula)
                {
                    throw new FormulaException("GetBooleanValue first argument must be the Guid of a form sourceValue", new List<FormulaArgument>() { sourceValue, valueToMatch });
                }

                // A Guid constant is only valid when it carries a ValueId, which the list branch
                // below compares with the selected items.
                if (valueToMatch.Type == FormulaArgument.ArgumentType.ConstantGuid)
                {
                    // Checking if the valueToMatch argument is of type Guid
                    if (valueToMatch.ValueId == null)
                    {
                        throw new FormulaException($"FormulaFunctions.{Enum.GetName(typeof(FormulaFunctions), function)} second argument must a constant Guid corresponding to the id of the list item", new List<FormulaArgument>() { sourceValue, valueToMatch });
                    }
                }

                // Checkbox or switch: a missing value on either side counts as false, so an unset
                // checkbox matches false.
                if (sourceValue.Field.FormFieldDefinition.FieldType == FormFieldType.Checkbox ||
                    sourceValue.Field.FormFieldDefinition.FieldType == FormFieldType.Switch)
                {
                    // GetBooleanValue(Quelle.Checkbox1 (o/n), true/false)
                    bool sourceBl = ((bool?)await sourceValue.GetValue()).GetValueOrDefault();
                    bool valueBl = ((bool?)await valueToMatch.GetValue()).GetValueOrDefault();
                    return sourceBl == valueBl;
                }
                else if (sourceValue.Field.FormFieldDefinition.FieldType == FormFieldType.ListChoice ||
                    sourceValue.Field.FormFieldDefinition.FieldType == FormFieldType.CascadedListChoice ||
                    sourceValue.Field.FormFieldDefinition.FieldType == FormFieldType.ColoredListChoice ||
                    sourceValue.Field.FormFieldDefinition.FieldType == FormFieldType.BluetoothListChoice)
                {
                    // A list field matches when the given item is among its selected values; with
                    // several selections any one of them is enough.
                    if (valueToMatch.ValueId == null ||
                        !FormulaHelper.List.IsSelected(sourceValue.Field, valueToMatch.ValueId.Value))
                    {
                        return false;
                    }

                    return true;
                }
                else if (sourceValue.Field.FormFieldDefinition.FieldType == FormFieldType.Text ||
                    sourceValue.Field.FormFieldDefinition.FieldType == FormFieldType.LocationMap)
                {
                    // For text and map location fields, empty and null count as equal, and the
                    // comparison ignores case: "ABC" matches "abc".
                    if (string.IsNullOrEmpty(valueToMatch.ValueStr) && string.IsNullOrEmpty(sourceValue.Field.ValueStr))
                    {
                        return true;
                    }

                    return valueToMatch.ValueStr?.ToLower() == sourceValue.Field.ValueStr?.ToLower();
                }
                else if (sourceValue.Field.FormFieldDefinition.FieldType == FormFieldType.ParentForm)
                {
                    // Checking if an element has a parent or not
                    bool valueBl = ((bool?)await valueToMatch.GetValue()).GetValueOrDefault();
                    // For a parent-form field the second argument says whether a parent is
                    // expected: true matches when ParentId is set, false when it is not.
                    return valueBl ? selvedexObject.ParentId != null : selvedexObject.ParentId == null;
                }
                else if (sourceValue.Field.FormFieldDefinition.FieldType == FormFieldType.NestedForm)
                {
                    // Checking if an element has a child or not
                    bool valueBl = ((bool?)await valueToMatch.GetValue()).GetValueOrDefault();
                    // A nested-form field with no values has no child, so it matches only when
                    // false was asked for.
                    if (sourceValue.Field.Values.Count == 0)
                    {
                        return !valueBl;
                    }

                    // Only the first stored child id is loaded; the child exists when its summary
                    // is found.
                    var selvedexObj = await FormDataManager.Instance.LoadObjectSummaryById(sourceValue.Field.Values.First().ValueChildId.Value);
                    return valueBl ? selvedexObj != null : selvedexObj == null;
                }

                // Any other field type matches unconditionally.
                return true;
            }

            /// <summary>
            /// Checks whether any selected item of the source list field has, in the given column,
            /// the value to check; the comparison ignores case.
            /// </summary>
            public static bool EqualsListValue(FormulaArgument sourceField, int valueIndex, FormulaArgument valueToCheck)
            {
                foreach (var fieldValue in sourceField.Field.Values)
                {
                    if (fieldValue != null && fieldValue.ValueListItemId != null)
                    {
                        // A column index outside an item's columns makes GetListItemValue throw,
                        // which ends the whole check rather than skipping that item.
                        var valueStr = FormulaHelper.List.GetListItemValue(sourceField.Field, fieldValue.ValueListItemId, valueIndex);

                        // A numeric ValueNum takes priority over ValueStr; its text form is what
                        // is compared with the column.
                        var valueToCheckStr = valueToCheck.ValueNum?.ToString() ?? valueToCheck.ValueStr;
                        if (valueStr?.ToLower() == valueToCheckStr?.ToLower())
                        {
                            // Returns on the first matching selection; free-text entries without a
                            // list item id are skipped.
                            return true;
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// Evaluates only the branch chosen by the condition, so the other argument's value is
            /// never computed.
            /// </summary>
            public static async Task<object> If(bool valueBl, FormulaArgument ifArgThenValue, FormulaArgument ifArgElseValue)
            {
                // A null else-value is replaced by an empty string while a null then-value stays
                // null, so the two branches treat a missing value differently.
                var obj = valueBl ? await ifArgThenValue.GetValue() : (await ifArgElseValue.GetValue() ?? string.Empty);
                // The text check ignores case, so "NULL" or "Null" also give null.
                if (obj?.ToString().ToLower() == "null") // Particular case: send null to indicate that the field should be cleaned from all values
                {
                    return null;
                }

                return obj;
            }

            /// <summary>
            /// Reads a field value from an ancestor object: level 1 is the direct parent, level 2
            /// the grandparent, and so on through each loaded object's ParentId.
            /// </summary>
            public static async Task<object> GetValueFromParent(Guid? parentObjectId, Guid parentFieldDefId, int level)
            {
                if (parentObjectId == null)
                {
                    return null;
                }

                // The loaded parent is disposed when the block ends; during recursion each level
                // stays open until the deeper call has returned.
                using (var parent = await FormDataManager.Instance.GetSelvedexObject(parentObjectId.Value, true))
                {
                    if (parent == null)
                    {
                        return null;
                    }

                    // Walks one level up per call; a level of 1 or less reads from the object
                    // loaded here.
                    if (level > 1)
                    {
                        return await GetValueFromParent(parent.ParentId, parentFieldDefId, level - 1);
                    }

                    // SingleOrDefault throws if two fields share the definition id; a missing
                    // field throws NotSupportedException, while a missing ancestor gives null.
                    var parentField = parent.Fields.SingleOrDefault(f => f.FormFieldDefinitionId == parentFieldDefId);
                    if (parentField == null)
                    {
                        throw new NotSupportedException($"GetValueFromParent: SourceValue not found for parent {parentObjectId.Value} sourceValue def {parentFieldDefId}");
                    }

                    return parentField.GetValue();
                }
            }

            /// <summary>
            /// Writes a formula argument into a field of an ancestor, walking depth levels up the
            /// same way as GetValueFromParent; a null object id does nothing.
            /// </summary>
            public static async Task SetValueToParent(Guid? parentObjectId, Guid parentFieldDefId, FormulaArgument valueArgument, int depth, string languageCode = null)
            {
                if (parentObjectId != null)
                {
                    using (var parent = await FormDataManager.Instance.GetSelvedexObject(parentObjectId.Value, true, true))
                    {
                        // Recursion passes this parent's ParentId, so depth 2 writes into the
                        // grandparent.
                        if (depth > 1)
                        {
                            await FormulaHelper.Others.SetValueToParent(parent.ParentId, parentFieldDefId, valueArgument, depth - 1, languageCode);
                        }
                        else
                        {
                            var field = parent?.Fields.SingleOrDefault(f => f.FormFieldDefinitionId == parentFieldDefId);
                            if (field == null)
                            {
                                throw new NotSupportedException($"SetValueFromParent: No parent or sourceValue found for parent {parentObjectId.Value} sourceValue def {parentFieldDefId}");
                            }

                            // The new value is set from the formula argument first, and the parent
                            // is saved only when that actually changed it.
                            await field.SetValueFromFormulaArgument(valueArgument, languageCode);
                            if (parent.HasChanged)
                            {
                                await FormDataManager.Instance.OptimizedSaved(parent);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Concatenates the arguments into a target field from a button; as an async void
            /// method it cannot be awaited, so the assignment happens after the caller has already
            /// continued.
            /// </summary>
            public static async void Concat_Btn(FormulaArgument target, FormulaArgument separator, List<FormulaArgument> arguments, string languageCode)
            {
                string resConcat = await FormulaHelper.String.Concat(separator, arguments, languageCode);

                // A target that already holds text is not overwritten silently: a confirmation
                // message naming the field is sent, and the text is set only when the user answers
                // yes.
                if (!string.IsNullOrEmpty(target.Field.ValueStr))
                {
                    NotificationMessageHelper.Send(
                        new NotificationMessage(
                            string.Format(ResStrings.ConfirmReplaceContent_Msg, target.Field.FormFieldDefinition.GetName(languageCode)),
                            string.Format(ResStrings.ConfirmReplaceContent_Ttl, target.Field.FormFieldDefinition.GetName(languageCode)),
                            ResStrings.Yes,
                            ResStrings.No,
                            (userConfirm) =>
                            {
                                if (userConfirm)
                                {
                                    // Runs in the callback, using the result computed before the
                                    // question was asked.
                                    target.Field.ValueStr = resConcat;
                                }
                            }));
                }
                else
                {
                    target.Field.ValueStr = resConcat;
                }
            }

            /// <summary>
            /// Replaces the field's values with one PDF reference and a page number, taken either
            /// from formula arguments or from parameters of a selected list item.
            /// </summary>
            public static async Task<ObservableCollection<ListItemValueModel>> SetPdf(SelvedexObjectFieldModel sourceField, FormulaArgument fileNameOrListField, FormulaArgument pageNumberArg)
            {
                string pdfName = null;
                int defaultPageNumber = 0;

                if (pageNumberArg != null)
                {
                    // Decimal page numbers are truncated; a missing or non-numeric argument gives
                    // page 0.
                    defaultPageNumber = (int)(await pageNumberArg.TryToGetDecimalValue()).GetValueOrDefault();
                }

                if (fileNameOrListField.Type == FormulaArgument.ArgumentType.Field &&
                    fileNameOrListField.Field.FormFieldDefinition.FieldType == FormFieldType.ListChoice)
                {
                    // Getting valueof the list and search for pdfName=xxx and pageNumber=xxx
                    var field = fileNameOrListField.Field;
                    // Only the first selected item is considered; with no selection the PDF name
                    // stays null and the field is just cleared.
                    var itemId = field.Values.Select(f => f.ValueListItemId).FirstOrDefault();

                    if (itemId != null)
                    {
                        var paramsValue = field.FormFieldDefinition.List.Items.Where(li => li.Id == itemId).Select(li => li.ParamsValue).FirstOrDefault();
                        if (paramsValue != null)
                        {
                            // ParamsValue is read as comma-separated key=value pairs; example
                            // "pdfName=plan.pdf,pageNumber=3" gives name "plan.pdf" and page 3,
                            // overriding the page argument.
                            var split = paramsValue.Split(',');

                            // Looking for pageNumber=xxx
                            var pageNumberParam = split.FirstOrDefault(p => p.StartsWith("pageNumber="));
                            // Prefixes must match exactly: a pair written " pageNumber=3" after a
                            // space is ignored, and a page value that is not an integer makes
                            // int.Parse throw.
                            if (pageNumberParam != null)
                            {
                                defaultPageNumber = int.Parse(pageNumberParam.Replace("pageNumber=", ""));
                            }

                            // Looking for pdfName=xxx
                            var pdfParam = split.FirstOrDefault(p => p.StartsWith("pdfName="));
                            if (pdfParam != null)
                            {
                                pdfName = pdfParam.Replace("pdfName=", "");
                            }
                        }
                    }
                }
                else
                {
                    // Any other argument is taken as the file name through its text value.
                    var fileName = await fileNameOrListField?.GetValue();
                    pdfName = fileName?.ToString();
                }

                // Existing values are cleared even when no PDF name is found, so the field ends
                // empty in that case.
                sourceField.Values.Clear();
                if (!string.IsNullOrEmpty(pdfName))
                {
                    var listItemValue = ListItemValueModel.NewFreeTextItemValue(pdfName);
                    // The new entry is marked as already uploaded and carries the page number in
                    // ValueNum.
                    listItemValue.IsMediaUploaded = true;
                    listItemValue.ValueNum = defaultPageNumber;

                    sourceField.AddNewValue(listItemValue);
                }
                // The change message is sent in every case, including when the field was only
                // cleared.
                FormDataMessageHelper.SendSetPdfChanged(sourceField.SelvedexObjectId, sourceField.Id);
                return sourceField.Values;
            }

            /// <summary>
            /// Lists the distinct non-blank values of all fields whose definition is bound to one
            /// of the roles given as arguments, sorted and joined with ", ".
            /// </summary>
            public static async Task<string> GetUserOrGroupForRole(SelvedexObjectModel selvedexObject, List<FormulaArgument> evaluateArguments, FormulaFunctions function)
            {
                var listRole = new List<UserRole>();

                foreach (var arg in evaluateArguments)
                {
                    var argumentValue = (decimal?)await arg.GetValue();
                    // Each argument's decimal value is truncated to int and cast to UserRole;
                    // arguments with no value add no role.
                    var arguValue = (int?)argumentValue;

                    if (arguValue.HasValue)
                    {
                        listRole.Add((UserRole)arguValue.Value);
                    }
                }

                var users = selvedexObject.Fields.Where(f =>
                {
                    if (f.FormFieldDefinition.UserRole != null)
                    {
                        if (listRole.Contains(f.FormFieldDefinition.UserRole.Value))
                        {
                            return !string.IsNullOrWhiteSpace(f.ValueStr);
                        }
                    }
                    return false;
                }).Select(f => f.ValueStr).Distinct();
                // Example: fields holding "beta", "alpha" and "beta" for the chosen roles give
                // "alpha, beta"; no matching field gives an empty string.
                return string.Join(", ", users.OrderBy(u => u));
            }
        }

        /// <summary>
        /// Text functions; all of them go through Concat to turn arguments into strings, so list
        /// fields yield item names rather than ids.
        /// </summary>
        public static class String
        {
            /// <summary>
            /// Joins the text of the arguments with the separator, leaving out empty parts; list
            /// fields contribute the names of their selected items.
            /// </summary>
            public static async Task<string> Concat(FormulaArgument separator, List<FormulaArgument> arguments, string languageCode)
            {
                object sep = await separator.GetValue();
                // The two characters backslash and n in the separator become a real line break; a
                // null separator means parts are joined directly.
                string separatorStr = sep?.ToString().Replace(@"\n", Environment.NewLine);
                var sb = new StringBuilder();
                // The separator is evaluated before this check, so it is read even when there is
                // nothing to join.
                if (arguments == null || arguments.Count == 0)
                {
                    return null;
                }

                foreach (var argument in arguments)
                {
                    if (argument != null)
                    {
                        var str = (await argument.GetValue())?.ToString();

                        if (argument.Type == FormulaArgument.ArgumentType.Field)
                        {
                            var field = argument.Field.FormFieldDefinition;
                            // For list-type fields the plain value is discarded and rebuilt from
                            // the stored entries: free text as it is, list items by name in the
                            // requested language.
                            if (field.IsListItemValueType)
                            {
                                str = string.Empty;
                                foreach (var listItemValue in argument.Field.Values)
                                {
                                    if (listItemValue.ValueListItemId == null)
                                    {
                                        if (!string.IsNullOrEmpty(listItemValue.ValueStr))
                                        {
                                            str = str + listItemValue.ValueStr + separatorStr;
                                        }
                                    }
                                    else
                                    {
                                        var listItem = field.List.Items.SingleOrDefault(i => i.Id == listItemValue.ValueListItemId.Value);
                                        if (listItem != null)
                                        {
                                            str = str + listItem.GetName(languageCode) + separatorStr;
                                        }
                                    }
                                }

                                // Removes the separator appended after the last entry; example
                                // items "Red" and "Blue" with ", " give "Red, Blue".
                                if (!string.IsNullOrEmpty(str)
                                    && !string.IsNullOrEmpty(separatorStr))
                                {
                                    str = str.Substring(0, str.Length - separatorStr.Length);
                                }
                            }
                        }

                        if (!string.IsNullOrEmpty(str))
                        {
                            // Every non-empty part is followed by the separator, and the final one
                            // is cut off below; example separator "-" with "a", "" and "b" gives
                            // "a-b".
                            sb.Append(str);
                            if (!string.IsNullOrEmpty(separatorStr))
                            {
                                sb.Append(separatorStr);
                            }
                        }
                    }
                }

                // When arguments exist but all are empty, the result is an empty string rather
                // than null.
                string result = sb.ToString();

                if (!string.IsNullOrEmpty(result)
                    && !string.IsNullOrEmpty(separatorStr))
                {
                    result = result.Substring(0, result.Length - separatorStr.Length);
                }

                return result;
            }

            public static async Task<string> GetValue(FormulaArgument argument, string languageCode)
            {
                // Text of a single argument through Concat with no separator; a multi-selection
                // list field therefore yields its item names run together.
                return await Concat(new FormulaArgument(FormulaArgument.ArgumentType.ConstantString) { ValueStr = null }, new List<FormulaArgument>() { argument }, languageCode);
            }

            /// <summary>
            /// Replaces occurrences of one text in another; all three arguments are turned into
            /// text the same way as in GetValue.
            /// </summary>
            public static async Task<string> Replace(FormulaArgument source, FormulaArgument search, FormulaArgument replace, string languageCode)
            {
                FormulaArgument separatorArg = new FormulaArgument(FormulaArgument.ArgumentType.ConstantString) { ValueStr = null };
                string sourceString = await FormulaHelper.String.Concat(separatorArg, new List<FormulaArgument>() { source }, languageCode);
                string searchString = await FormulaHelper.String.Concat(separatorArg, new List<FormulaArgument>() { search }, languageCode);
                string replaceString = await FormulaHelper.String.Concat(separatorArg, new List<FormulaArgument>() { replace }, languageCode);

                // An empty search or replacement text returns the source unchanged, so this
                // function cannot delete matches by replacing them with nothing.
                if (string.IsNullOrEmpty(sourceString) ||
                    string.IsNullOrEmpty(searchString) ||
                    string.IsNullOrEmpty(replaceString))
                {
                    return sourceString;
                }

                // string.Replace compares ordinally and is case-sensitive: "Abc" with search "a"
                // is left as it is.
                return sourceString.Replace(searchString, replaceString);
            }

            /// <summary>
            /// Keeps the first characters of the argument's text; empty or missing text gives null.
            /// </summary>
            public static async Task<string> Left(FormulaArgument stringArg, FormulaArgument lengthArg)
            {
                var str = (await stringArg.GetValue())?.ToString();
                if (string.IsNullOrEmpty(str))
                {
                    return null;
                }

                // The length is truncated to int and a missing length counts as 0, which returns
                // an empty string; example "ABCDE" with 3 gives "ABC", with 10 the whole text.
                int intLength = (int)((await lengthArg.TryToGetDecimalValue()).GetValueOrDefault());
                return str.Length >= intLength ? str.Substring(0, intLength) : str;
            }

            /// <summary>
            /// Keeps the last characters of the argument's text, with the same empty-text rule as
            /// Left.
            /// </summary>
            public static async Task<string> Right(FormulaArgument stringArg, FormulaArgument lengthArg)
            {
                var str = (await stringArg.GetValue())?.ToString();
                if (string.IsNullOrEmpty(str))
                {
                    return null;
                }

                int intLength = (int)((await lengthArg.TryToGetDecimalValue()).GetValueOrDefault());
                // Example: "ABCDE" with length 2 starts at index 3 and gives "DE"; a length past
                // the end returns the whole text.
                return str.Length >= intLength ? str.Substring(str.Length - intLength, intLength) : str;
            }
        }
    }
}

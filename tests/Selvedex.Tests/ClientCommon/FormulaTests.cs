/*
 * Builds records in memory whose definition holds two numeric inputs plus computed fields, then
 * checks what the formula managers write into those fields. Record ties each value field to its
 * definition and turns on change notification. InitFormulas then evaluates the formulas, and a
 * later edit to an argument leads to a new result, which the tests wait for with a short delay.
 * Each test that initialises a manager calls Dispose on that shared Instance with its record id.
 * The last test builds a FormulaExpression directly to check the parse error.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LanraVel.Client.Common.Domain.Formula;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition;
using Xunit;

namespace Selvedex.Tests.ClientCommon
{
    /// <summary>
    /// Formulas of a record, evaluated through FormulaManager and FormulaVisibilityManager as a
    /// form does when it opens and when a field changes.
    /// </summary>
    public class FormulaTests
    {
        /// <summary>
        /// Definition ids of the two numeric inputs. They are static, so every record built here
        /// shares them, and argument lists can name them as "{A};{B}".
        /// </summary>
        private static readonly Guid A = Guid.NewGuid(), B = Guid.NewGuid();

        /// <summary>
        /// A record with two numeric input fields A and B and the given computed fields.
        /// </summary>
        private static SelvedexObjectModel Record(params FormFieldDefinitionModel[] computed)
        {
            var definition = new FormDefinitionModel { Id = Guid.NewGuid(), WktEpsgSystem = Unit.Common.Enum.Epsg.SwitzLv95 };
            // DefaultOrder is text. The inputs take "1" and "2", so computed fields, which default
            // to "3", come after them.
            definition.Fields.Add(new FormFieldDefinitionModel { Id = A, FieldType = FormFieldType.Numeric, DefaultOrder = "1" });
            definition.Fields.Add(new FormFieldDefinitionModel { Id = B, FieldType = FormFieldType.Numeric, DefaultOrder = "2" });
            definition.Fields.AddRange(computed);

            var record = new SelvedexObjectModel { Id = Guid.NewGuid(), FormDefinitionId = definition.Id };
            // One value field per definition field, each pointing back to its record and visible
            // from the start, so the visibility test can watch a formula hide it.
            foreach (var fieldDefinition in definition.Fields)
                record.Fields.Add(new SelvedexObjectFieldModel { Id = Guid.NewGuid(), FormFieldDefinitionId = fieldDefinition.Id, SelvedexObject = record, IsVisible = true });
            record.MapDefinition(definition);
            // Notification is turned on only after construction, so the tests' later ValueNum
            // assignments are the changes that get observed.
            foreach (var field in record.Fields)
                field.EnablePropertyChanged = true;
            return record;
        }

        /// <summary>
        /// Formula text uses {n} placeholders; values is a semicolon-separated list of field
        /// definition ids, where {0} takes the first id. Order defaults to "3"; tests with several
        /// computed fields pass later orders.
        /// </summary>
        private static FormFieldDefinitionModel Computed(FormFieldType type, string formula, string values = null, string order = "3") =>
            new FormFieldDefinitionModel { Id = Guid.NewGuid(), FieldType = type, DefaultOrder = order, FormulaDefinition = formula, FormulaValues = values };

        /// <summary>
        /// Tests know only definition ids, so value fields are looked up by them.
        /// </summary>
        private static SelvedexObjectFieldModel Field(SelvedexObjectModel record, Guid definitionId) => record.GetStandardFieldByDefId(definitionId);

        [Fact]
        public async Task ArithmeticIsComputedOnOpenAndAgainWhenAnArgumentChanges()
        {
            // With A=3 and B=4 the formula gives 3 + 4*2 = 11; after A becomes 10 it gives 10 + 8
            // = 18.
            var sum = Computed(FormFieldType.Numeric, "ADD({0};MUL({1};2))", $"{A};{B}");
            var record = Record(sum);
            Field(record, A).ValueNum = 3;
            Field(record, B).ValueNum = 4;

            await FormulaManager.Instance.InitFormulas(record, "en");
            Assert.Equal(11m, Field(record, sum.Id).ValueNum);

            // The assignment raises change notification, and the 50 ms delay leaves time for the
            // recomputation before the assert.
            Field(record, A).ValueNum = 10;
            await Task.Delay(50);
            Assert.Equal(18m, Field(record, sum.Id).ValueNum);
            FormulaManager.Instance.Dispose(record.Id);
        }

        [Fact]
        public async Task ConditionPicksTheBranchFromTheComparison()
        {
            // 5 > 2 picks the first branch, and the quoted literal lands in ValueStr of the text
            // field.
            var label = Computed(FormFieldType.TextField, "IF(GREATER({0};{1});\"more\";\"less\")", $"{A};{B}");
            var record = Record(label);
            Field(record, A).ValueNum = 5;
            Field(record, B).ValueNum = 2;

            await FormulaManager.Instance.InitFormulas(record, "en");

            Assert.Equal("more", Field(record, label.Id).ValueStr);
            FormulaManager.Instance.Dispose(record.Id);
        }

        [Fact]
        public async Task ComparisonsOfListsOfEmptyTextAndOfNestedResultsUseTheirValues()
        {
            // Two list fields and a free-text note for the computed fields below to compare; the
            // note is never given a value.
            var first = new FormFieldDefinitionModel { Id = Guid.NewGuid(), FieldType = FormFieldType.List, DefaultOrder = "3" };
            var second = new FormFieldDefinitionModel { Id = Guid.NewGuid(), FieldType = FormFieldType.List, DefaultOrder = "4" };
            var note = new FormFieldDefinitionModel { Id = Guid.NewGuid(), FieldType = FormFieldType.TextField, DefaultOrder = "5" };
            // Both lists are given the same two items, pier and arch, so EQUALS_TO reports them
            // equal.
            var sameLists = Computed(FormFieldType.TextField, "IF(EQUALS_TO({0};{1});\"same\";\"different\")", $"{first.Id};{second.Id}", "6");
            // The note stays unset, so it never equals "abc", and both note formulas give "other".
            var noteIsAbc = Computed(FormFieldType.TextField, "IF(EQUALS({0};\"abc\");\"abc\";\"other\")", note.Id.ToString(), "7");
            // GET_YEAR takes no argument, so no value list is passed; the result is expected to be
            // next year.
            var nextYear = Computed(FormFieldType.Numeric, "ADD(GET_YEAR();1)", order: "8");
            var noteIsNotAbc = Computed(FormFieldType.TextField, "IF(NOT_EQUALS({0};\"abc\");\"other\";\"abc\")", note.Id.ToString(), "9");
            // The first list holds pier, whose item value is "P;pier"; part 1 of it matches
            // "pier", so NOT_EQUALS_TO_LIST_VALUE is false and the second branch, "pier", is
            // chosen.
            var firstIsNotPier = Computed(FormFieldType.TextField, "IF(NOT_EQUALS_TO_LIST_VALUE({0};1;\"pier\");\"other\";\"pier\")", first.Id.ToString(), "10");
            var record = Record(first, second, note, sameLists, noteIsAbc, nextYear, noteIsNotAbc, firstIsNotPier);
            Guid pier = Guid.NewGuid(), arch = Guid.NewGuid();
            // Only pier is given a list item; arch is referenced by both fields but has no item in
            // the list.
            first.List = new LanraVel.Common.Model.FormDefinition.List.ListModel { Items = { new LanraVel.Common.Model.FormDefinition.List.ListItemModel { Id = pier, Value = "P;pier" } } };
            foreach (var list in new[] { first, second })
            {
                Field(record, list.Id).Values.Add(new ListItemValueModel { Id = Guid.NewGuid(), ValueListItemId = pier });
                Field(record, list.Id).Values.Add(new ListItemValueModel { Id = Guid.NewGuid(), ValueListItemId = arch });
            }

            await FormulaManager.Instance.InitFormulas(record, "en");

            Assert.Equal("same", Field(record, sameLists.Id).ValueStr);
            Assert.Equal("other", Field(record, noteIsAbc.Id).ValueStr);
            Assert.Equal(DateTimeOffset.Now.Year + 1, Field(record, nextYear.Id).ValueNum);
            Assert.Equal("other", Field(record, noteIsNotAbc.Id).ValueStr);
            Assert.Equal("pier", Field(record, firstIsNotPier.Id).ValueStr);
            FormulaManager.Instance.Dispose(record.Id);
        }

        [Fact]
        public async Task VisibilityFormulaHidesTheFieldUntilItsConditionHolds()
        {
            // With A=3, GREATER(A;10) is false, so initialisation hides the note that Record
            // created visible.
            var note = new FormFieldDefinitionModel { Id = Guid.NewGuid(), FieldType = FormFieldType.TextField, DefaultOrder = "3",
                                                      VisibilityFormulaDefinition = "GREATER({0};10)", VisibilityFormulaValues = A.ToString() };
            var record = Record(note);
            Field(record, A).ValueNum = 3;

            await FormulaVisibilityManager.Instance.InitFormulas(record, "en");
            Assert.False(Field(record, note.Id).IsVisible);

            // Raising A to 12 makes the condition true, and after the delay the field shows again.
            Field(record, A).ValueNum = 12;
            await Task.Delay(50);
            Assert.True(Field(record, note.Id).IsVisible);
            FormulaVisibilityManager.Instance.Dispose(record.Id);
        }

        [Fact]
        public async Task CoordinateFunctionsGiveTheRecordPositionInSwissGrid()
        {
            // The argument x gives east and y gives north; the results come back as text and are
            // parsed to decimals, with 1 m allowed on either side.
            var east = Computed(FormFieldType.TextField, "GET_LV95_POSITION(x)");
            var north = Computed(FormFieldType.TextField, "GET_LV95_POSITION(y)", order: "4");
            var record = Record(east, north);
            // The Bern reference point of the Swiss grid: E 2 600 000, N 1 200 000.
            record.Latitude = 46.9510827861504654;
            record.Longitude = 7.4386324175389165;

            await FormulaManager.Instance.InitFormulas(record, "en");

            Assert.InRange(decimal.Parse(Field(record, east.Id).ValueStr, System.Globalization.NumberStyles.Number), 2599999m, 2600001m);
            Assert.InRange(decimal.Parse(Field(record, north.Id).ValueStr, System.Globalization.NumberStyles.Number), 1199999m, 1200001m);
            FormulaManager.Instance.Dispose(record.Id);
        }

        [Fact]
        public void MalformedFormulaIsRejectedWithTheFieldNamed()
        {
            // ADD lacks its closing parenthesis. The test builds no manager state, so it needs
            // neither InitFormulas nor Dispose.
            var broken = Computed(FormFieldType.Numeric, "ADD({0};{1}", $"{A};{B}");
            var record = Record(broken);

            // The expression is built straight from the field and the language; its message must
            // carry the field's definition id.
            var error = Assert.Throws<FormulaException>(() => new FormulaExpression(Field(record, broken.Id), "en"));
            Assert.Contains(broken.Id.ToString(), error.ErrorMessage);
        }
    }
}

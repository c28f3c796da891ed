/*
 * Lays out form fields in a Xamarin.Forms Grid. CreateRowAndColumnDefinitions derives how many
 * rows and columns are needed from the fields' layout models and adds matching definitions, and
 * FillGridAttributes copies a single layout's row, column and spans onto a view as attached Grid
 * properties. Both read the same layout values, so a field's cell always falls inside the
 * definitions created for its list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanraVel.Client.Common.Views.Form.Factory;
using LanraVel.Client.Common.Views.Form.FormFields.Forms;
using LanraVel.Client.Common.Views.Form.FormFields.Interfaces;
using LanraVel.Common.Model.FormDefinition.Layout;
using Xamarin.Forms;

namespace LanraVel.Client.Common.Tools.Extensions
{
    public static class GridExtension
    {
        /// <summary>
        /// Counts come from each field's furthest extent: a field at Row 2 with RowSpan 2 needs
        /// rows 0 to 3, so four rows. An empty list adds no rows or columns. Definitions are
        /// appended to any already present on the grid.
        /// </summary>
        public static void CreateRowAndColumnDefinitions(this Grid grid, List<IFormFieldControl> allFields)
        {

            int maxRow = 0;
            int maxColumn = 0;
            List<int> nestedRows = new List<int>();
            foreach (var field in allFields)
            {
                maxColumn = Math.Max(maxColumn, field.FieldLayout.Column + field.FieldLayout.ColumnSpan);
                maxRow = Math.Max(maxRow, field.FieldLayout.Row + field.FieldLayout.RowSpan);
                if (field is UnitNestedForm)
                {
                    nestedRows.Add(field.FieldLayout.Row);
                }
            }


            grid.RowSpacing = 0;
            for (var r = 0; r < maxRow; r++)
            {
                var rowDef = new RowDefinition();
                rowDef.Height = GridLength.Auto;
                // Only the starting row of a nested form takes the remaining height (Star); every
                // other row, including rows it spans, sizes to its content.
                if (nestedRows.Contains(r))
                {
                    rowDef.Height = GridLength.Star;
                }
                grid.RowDefinitions.Add(rowDef);
            }

            for (var c = 0; c < maxColumn; c++)
            {
                // All columns get equal weight: with 4 columns each is 0.25 star, so each gets a
                // quarter of the width.
                grid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(1.0 / maxColumn, GridUnitType.Star)
                });
            }



            // Debug overlay: each cell gets a label reading "row:column" on a random background
            // colour.
            if (FormFactory.DebugUi)
            {
                for (var r = 0; r < maxRow; r++)
                {
                    for (var c = 0; c < maxColumn; c++)
                    {
                        var rnd = new Random();
                        var color = Color.FromRgb(rnd.Next(256), rnd.Next(256), rnd.Next(256));
                        var box = new Label { Text = $"{r}:{c}", BackgroundColor = color, TextColor = Color.DarkRed, FontAttributes = FontAttributes.Bold};
                        Grid.SetColumnSpan(box, (int)maxColumn);
                        grid.Children.Add(box, c, r);
                    }
                }
            }
        }

        /// <summary>
        /// The values go into attached properties, so they take effect once the view is a child of
        /// a Grid.
        /// </summary>
        public static void FillGridAttributes(this BindableObject fieldView, LayoutFieldModel fieldLayout)
        {
            fieldView.SetValue(Grid.ColumnProperty, fieldLayout.Column);
            fieldView.SetValue(Grid.RowProperty, fieldLayout.Row);
            fieldView.SetValue(Grid.ColumnSpanProperty, fieldLayout.ColumnSpan);
            fieldView.SetValue(Grid.RowSpanProperty, fieldLayout.RowSpan);
        }
    }
}

using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Tools;
using LanraVel.Client.Common.ViewModels.Form;
using System;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form.FormFields
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitLabel
    {
        #region FieldType dependencyproperty

        /// <summary>
        /// Het type van het formulierveld.
        /// </summary>
        public FormFieldType FieldType
        {
            get => (FormFieldType)GetValue(FieldTypeProperty);
            set => SetValue(FieldTypeProperty, value);
        }

        /// <summary>
        /// Dependencyproperty for the FieldType property
        /// </summary>
        public static readonly BindableProperty FieldTypeProperty =
            BindableProperty.Create(
                "FieldType",
                typeof(FormFieldType),
                typeof(UnitLabel),
                FormFieldType.Label,
                BindingMode.TwoWay,
                null,
                OnFieldTypeChanged);

        /// <summary>
        /// Controleert de waarden wanneer FormFieldType gewijzigd is. Change eventhandler for the FieldType dependencyproperty
        /// </summary>
        /// <param name="bindable">UnitLabel control</param>
        /// <param name="oldvalue">Oude waarde van het type van het formulierveld</param>
        /// <param name="newvalue">Nieuwe waarde van het type van het formulierveld</param>
        private static void OnFieldTypeChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var thisUnitLabel = (UnitLabel)bindable;

            // The new value is already stored when this handler runs, so reading the property
            // gives the same result as newvalue. Only NUM changes the alignment; switching away
            // from NUM does not restore it.
            if (thisUnitLabel.FieldType == FormFieldType.NUM)
            {
                thisUnitLabel.LblValue.HorizontalTextAlignment = TextAlignment.End;
            }
        }

        /// <summary>
        /// Aantal cijfers achter de komma.
        /// Nodig voor het formatteren van een nummeriek veld als deze een nummeriek veld is (ValueNum).
        /// </summary>
        public int? NumPrecision
        {
            get => (int?)GetValue(NumPrecisionProperty);
            set => SetValue(NumPrecisionProperty, value);
        }

        /// <summary>Dependencyproperty for the NumPrecision property</summary>
        public static readonly BindableProperty NumPrecisionProperty =
            BindableProperty.Create(
                "NumPrecision",
                typeof(int?),
                typeof(UnitLabel),
                0,
                BindingMode.TwoWay,
                null,
                null);
        #endregion FieldType dependencyproperty

        #region ValueString

        /// <summary>
        /// Geeft de value van het formulierveld.
        /// </summary>
        public string ValueString
        {
            get => (string)GetValue(ValueStringProperty);
            set => SetValue(ValueStringProperty, value);
        }

        /// <summary>Dependencyproperty for the ValueString property</summary>
        public static readonly BindableProperty ValueStringProperty =
            BindableProperty.Create(
                "ValueString",
                typeof(string),
                typeof(UnitLabel),
            default,
            BindingMode.TwoWay);
        #endregion ValueString

        #region ValueNum dependencyproperty

        /// <summary>
        /// Ongeformatteerde value van het Nummeriek form field (opgeslagen value)
        /// </summary>
        public decimal? ValueNum
        {
            get => (decimal?)GetValue(ValueNumProperty);
            set => SetValue(ValueNumProperty, value);
        }

        /// <summary>Dependencyproperty for the ValueNum property</summary>
        public static readonly BindableProperty ValueNumProperty =
            BindableProperty.Create(
                "ValueNum",
                typeof(decimal?),
                typeof(UnitLabel),
            default,
            BindingMode.TwoWay,
            null,
            OnValueNumChanged);

        /// <summary>
        /// Controleert wanneer de ValueNum gewijzigd is. Change eventhandler for the ValueNum dependencyproperty.
        /// </summary>
        /// <param name="bindable">UnitLabel</param>
        /// <param name="oldvalue">Oude value voor om de wijziging van de ValueNum</param>
        /// <param name="newvalue">Nieuwe waarde voor om de wijziging van de ValueNum</param>
        private static void OnValueNumChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var thisUnitLabel = (UnitLabel)bindable;
            // A null value clears ValueString, which hides LblValue through the
            // IsNotNullToBoolConv binding in the XAML. The precision used is the one current at
            // the time of the change.
            thisUnitLabel.ValueString = (newvalue == null) ? null : thisUnitLabel.ConvertDecimalToString((decimal?)newvalue, thisUnitLabel.NumPrecision);
        }
        #endregion ValueNum dependencyproperty

        #region HorizontalTextAlignment
        
        /// <summary>
        /// Both labels bind their horizontal alignment to this property through the Root reference
        /// in the XAML.
        /// </summary>
        public TextAlignment HorizontalTextAlignment
        {
            get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty);
            set => SetValue(HorizontalTextAlignmentProperty, value);
        }

        public static readonly BindableProperty HorizontalTextAlignmentProperty =
            BindableProperty.Create(
                "HorizontalTextAlignment",
                typeof(TextAlignment),
                typeof(UnitLabel),
                TextAlignment.Start,
                BindingMode.TwoWay,
                null,
                null);
        #endregion

        /// <summary>
        /// FormulierveldControl dat de naam en de waarde van een veld als tekst toont. Constructor.
        /// </summary>
        /// <param name="viewModel">FormViewModel</param>
        /// <param name="field">Het formulierveld dat gebind wordt.</param>
        [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "Reviewed")]
        public UnitLabel(FormViewModel viewModel, SelvedexObjectFieldModel field) : base(viewModel)
        {
            this.InitializeComponent();

            this.Source = field;
            // Set before the early return so bindings in the XAML resolve against the field even
            // when the definition is missing.
            BindingContext = this.Source;

            // Without a source or field definition the control keeps its defaults: no colours, no
            // caption and no value binding.
            if (Source == null || Source?.FormFieldDefinition == null) return;

            // Color.FromHex is applied only to non-empty strings, so an absent parameter leaves
            // the platform colour in place.
            if (!string.IsNullOrEmpty(this.ExtraParameters.TextColor))
                this.LblValue.TextColor = Color.FromHex(this.ExtraParameters.TextColor);

            if (!string.IsNullOrEmpty(this.ExtraParameters.BackgroundColor))
                this.LblValue.BackgroundColor = Color.FromHex(this.ExtraParameters.BackgroundColor);

            var formatString = ExtraParameterHelper.GetParameterStringValue(
                Source.FormFieldDefinition.ExtraParameter, 
                "format");
            var formFieldLabel = Source.FormFieldDefinition.GetName(viewModel.CodeLanguage);
            if (Source.FormFieldDefinition.FieldType == FormFieldType.NUM) {
                try
                {
                    // If the caption parses as a decimal, it is shown with the field's "format"
                    // extra parameter. Any caption that fails to convert or format falls back to
                    // the plain caption text.
                    LblHeader.Text = String.Format($"{{0:{formatString}}}", Convert.ToDecimal(formFieldLabel));
                } catch(Exception)
                {
                    LblHeader.Text = formFieldLabel;
                }
            } 
            else
                LblHeader.Text = formFieldLabel;

            if (this.FieldType == FormFieldType.NUM)
            {
                // Precision is set before the ValueNum binding below, because the binding pushes
                // the current value at once and OnValueNumChanged formats it with whatever
                // NumPrecision holds at that moment.
                this.NumPrecision = Source.FormFieldDefinition.NumPrecision == null ? null : (int?)Source.FormFieldDefinition.NumPrecision;

                this.SetBinding(
                    ValueNumProperty, 
                    new Binding { Source = Source, Path = "ValueNum", Mode = BindingMode.TwoWay });

                // This sets the value label directly, overriding the Root HorizontalTextAlignment
                // binding from the XAML so that numbers are right-aligned.
                this.LblValue.HorizontalTextAlignment = TextAlignment.End;
            }
            else
                this.SetBinding(
                    ValueStringProperty, 
                    new Binding { Source = Source, Path = "ValueStr", Mode = BindingMode.TwoWay });
        }

        public string ConvertDecimalToString(decimal? valueNum, int? nbDecimals)
        {
            var format = Source?.FormFieldDefinition?.Format;
            // A non-null Format always wins over the precision, even when it is an empty string.
            // Without a Format, 3.14159 with 2 decimals gives "3.14", and a null precision falls
            // back to "F0", giving "3".
            return format switch
            {
                { } => valueNum?.ToString(format),
                _ => valueNum is null ? null : valueNum.Value.ToString($"F{nbDecimals ?? 0}"),
            };
        }

        public object ConvertStringToDecimal(string valueStr)
        {
            // Parsing uses the current culture. Text that cannot be parsed, including null or
            // empty text, returns null instead of zero.
            if (Decimal.TryParse(valueStr, out Decimal result))
                return result;
            return null;
        }
    }
}

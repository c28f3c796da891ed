/*
 * Builds a form button from a field definition and runs the field's configured actions when it is
 * clicked. The constructor takes the label, enabled state, height and colors from the definition
 * and its extra parameters. If a wizard is named, the button can later be turned off when that
 * wizard reports it is disabled. ClickButtonCommand calls ExecuteClickButton, which awaits the
 * formula, visibility formula, wizard and clipboard actions in that order, each only when
 * configured.
 */
using LanraVel.Client.Common.Domain.Formula;
using LanraVel.Client.Common.Domain.Manager.Data;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Client.Common.Views.Form.FormFields.Base;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition.ExtraParameters;
using LanraVel.Common.Tools;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form.FormFields
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitButton : FormFieldControlBase
    {

        public Command ClickButtonCommand { get; set; }

        public UnitButton(FormViewModel viewModel, SelvedexObjectFieldModel field) : base(viewModel)
        {
            // Created before InitializeComponent, so the command already exists when the XAML is
            // loaded.
            ClickButtonCommand = new Command(ExecuteClickButton);

            InitializeComponent();

            Source = field;
            BindingContext = Source;

            // With no field, the label, enabled state, height and colors keep their XAML defaults.
            if (Source == null)
                return;

            Button.Text = Source.FormFieldDefinition.GetName(viewModel.CodeLanguage);
            // Enabled only when neither the field nor the whole form is read-only.
            Button.IsEnabled = !Source.FormFieldDefinition.IsReadOnly && !ViewModel.IsReadOnly;

            //Wizard
            if (!string.IsNullOrEmpty(ExtraParameters.WizardCode))
            {
                Device.InvokeOnMainThreadAsync(async () =>
                {
                    // Runs on the main thread after construction. The AND means the wizard check
                    // can only disable the button, never enable one the line above disabled.
                    Button.IsEnabled = Button.IsEnabled && await ViewModel.GetWizardIsEnabled(ExtraParameters.WizardCode);
                });
            }

            //Height
            var parameterHeight = ExtraParameterHelper.GetParameterIntValue(Source.FormFieldDefinition.ExtraParameter, "height");
            if (parameterHeight.HasValue)
                Button.HeightRequest = parameterHeight.Value;
            
            //Background color
            var parameterBackgroundColor = ExtraParameterHelper.GetParameterStringValue(Source.FormFieldDefinition.ExtraParameter, "backgroundColor");
            // Each style value is applied only when its parameter exists. Color strings are parsed
            // as hex, e.g. "#FF0000".
            if (parameterBackgroundColor != null)
                Button.BackgroundColor = Color.FromHex(parameterBackgroundColor);
            
            //Text color
            var parameterTextColor = ExtraParameterHelper.GetParameterStringValue(Source.FormFieldDefinition.ExtraParameter, "textColor");
            if (parameterTextColor != null)
                Button.TextColor = Color.FromHex(parameterTextColor);
        }

        /// <summary>
        /// The steps run one after another, each awaited before the next starts. Several can run on
        /// one click when more than one is configured.
        /// </summary>
        private async void ExecuteClickButton()
        {
            //Formula
            if (Source.FormFieldDefinition.HasFormula())
            {
                await SingletonBase<FormulaManager>.Instance.EvaluateNotRegistered(Source);
            }

            //Visibility formula
            if (Source.FormFieldDefinition.HasVisibilityFormula())
            {
                await SingletonBase<FormulaVisibilityManager>.Instance.EvaluateNotRegistered(Source);
            }

            //Wizard
            if (!string.IsNullOrEmpty(ExtraParameters.WizardCode))
            {
                await WizardManager.ExecuteWizard(Source.SelvedexObject, ExtraParameters.WizardCode, Source.FormFieldDefinition.ExtraParameter);
            }

            //ClipboardAction
            if (ExtraParameters.ClipboardAction != ClipboardAction.None)
            {
                await SingletonBase<ClipboardManager>.Instance.CopyPaste(Source);
            }
        }
    }
}

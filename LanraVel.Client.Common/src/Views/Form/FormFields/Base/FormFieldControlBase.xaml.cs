/*
 * Provides the shared base for form field views. It holds the field's data in Source, its layout
 * and the owning form view model, and works out one IsEnabled flag from the read-only settings of
 * the field definition and the view model. Subclasses call BindToViewModel so that view model
 * changes re-run RefreshIsEnabled, and override OnIsEnabledChanged to react to the new flag.
 * OnAppearing recomputes the flag each time the view shows, and Dispose unregisters message
 * handlers and drops the field references.
 */
using System;
using LanraVel.Client.Common.Tools.Messages;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Client.Common.Views.Form.FormFields.Interfaces;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition.ExtraParameters;
using LanraVel.Common.Model.FormDefinition.Layout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form.FormFields.Base
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public abstract class FormFieldControlBase : ContentView, IFormFieldControl
    {
        private bool _isEnabled = true;
        
        private FormViewModel _viewModel;
        public FormViewModel ViewModel { get => _viewModel; set { _viewModel = value; OnPropertyChanged(); } }

        #region IsViewModelReadOnly

        public static BindableProperty IsViewModelReadOnlyProperty = BindableProperty.Create(
            propertyName: nameof(IsViewModelReadOnly),
            returnType: typeof(bool?),
            declaringType: typeof(UnitDatePicker),
            defaultValue: default(bool?),
            propertyChanged: OnIsViewModelReadOnlyChanged);
        public bool? IsViewModelReadOnly
        {
            get => (bool?)GetValue(IsViewModelReadOnlyProperty);
            set => SetValue(IsViewModelReadOnlyProperty, value);
        }
        
        /// <summary>
        /// Ignores both values and recomputes from Source and ViewModel, so a change on the bound
        /// side only triggers the refresh.
        /// </summary>
        protected static void OnIsViewModelReadOnlyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var control = (FormFieldControlBase)bindable;
            control.RefreshIsEnabled();
        }
        #endregion

        public ExtraParametersModel ExtraParameters
        {
            // Null while no Source is assigned.
            get => Source?.FormFieldDefinition.ExtraParametersModel;
        }
        
        protected FormFieldControlBase() { }

        protected FormFieldControlBase(FormViewModel viewModel) 
        {
            ViewModel = viewModel;
        }

        public Guid TabId { get; set; }

        public SelvedexObjectFieldModel Source { get; set; }
        public LayoutFieldModel FieldLayout { get; set; }

        public bool IsEnabled
        {
            get => _isEnabled; 
            set
            {
                // The setter raises the change notification and calls the hook even when the value
                // is unchanged.
                _isEnabled = value;
                OnPropertyChanged();
                OnIsEnabledChanged(value);
            }
        }

        /// <summary>
        /// Bind for IsEnabled to ViewModel
        /// </summary>
        protected void BindToViewModel()
        {
            // One-way, so the control only listens. The refresh right after gives a correct flag
            // before any change arrives.
            SetBinding(IsViewModelReadOnlyProperty, new Binding { Source = ViewModel, Path = nameof(ViewModel.IsEnabled), Mode = BindingMode.OneWay });
            RefreshIsEnabled();
        }

        protected void RefreshIsEnabled()
        {
            // With no Source the field stays enabled. Otherwise both flags must be false: a
            // writable definition in a read-only view model gives false. ViewModel must be set
            // whenever Source is, or this throws.
            IsEnabled = Source == null || (!Source.FormFieldDefinition.IsReadOnly && !ViewModel.IsReadOnly);
        }

        public virtual void OnAppearing()
        {
            RefreshIsEnabled();
        }

        public virtual void OnDisappearing() {}
        protected virtual void OnIsEnabledChanged(bool value){}

        public virtual void Dispose()
        {
            // Clears the references so the control no longer holds the field data. A later refresh
            // would then leave it enabled.
            MessageHelper.Unregister(this);
            Source = null;
            FieldLayout = null;
        }

    }
}

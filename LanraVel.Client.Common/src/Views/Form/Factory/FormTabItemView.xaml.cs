/*
 * Shows one tab of a form: SetFields lays the field controls out in a private grid, and the grid
 * only becomes visible once RenderTab puts it into the XAML scroll view. OnAppearing and
 * OnDisappearing pass through to each field control placed directly on the grid, and the first
 * OnAppearing sets IsInitialized, which FormCoordinator.IsTabInitializationDone reads.
 * GetAllFields also reaches into container fields, and Dispose uses it to dispose every field
 * before dropping the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Tools.Extensions;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Client.Common.Views.Form.FormFields.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LogType = Microsoft.AppCenter.LogLevel;

namespace LanraVel.Client.Common.Views.Form.Factory
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormTabItemView : ContentView
    {
        /// <summary>
        /// Filled by SetFields without being shown; after Dispose it is null, so no other member
        /// that uses it may be called.
        /// </summary>
        Grid _gridLayout = new Grid();
        
        public ScrollView ScrollViewer => _scrollViewer;
        public bool IsInitialized { get; private set; }
        public FormViewModel FormViewModel { get; }
        public Guid TabItemId { get; }
        public int TabItemIndex { get; }

        public FormTabItemView(FormViewModel formViewModel, Guid tabId, int tabIndex)
        {
            InitializeComponent();

            FormViewModel = formViewModel;
            TabItemId = tabId;
            TabItemIndex = tabIndex;
        }
        
        public void SetFields(List<IFormFieldControl> fields)
        {
            _gridLayout.CreateRowAndColumnDefinitions(fields);
            fields.ForEach(f => _gridLayout.Children.Add((View)f));

            // A tab whose only field is a nested form gets no padding and no scrolling of its own,
            // so the nested form fills the whole tab.
            if (fields.Count == 1 && fields[0] is FormFields.Forms.UnitNestedForm)
            {
                ScrollViewer.Padding = new Thickness(0);
                ScrollViewer.Orientation = ScrollOrientation.Neither;
            }
        }

        public void OnAppearing()
        {
            DateTime start = DateTime.Now;
            // The children are copied to a list first, so a control that changes the grid while
            // appearing does not break this loop.
            foreach (var c in _gridLayout.Children.OfType<IFormFieldControl>().ToList())
            {
                c.OnAppearing();
            }
            
            if (!IsInitialized)
            {
                IsInitialized = true;
            }
            
            AppLogManager.Log($"Tab took {(DateTime.Now - start).TotalMilliseconds}ms to appear",
                AppLogManager.LogType.Navigation, LogType.Verbose);
        }

        public void OnDisappearing()
        {
            foreach (var c in _gridLayout.Children.OfType<IFormFieldControl>().ToList())
            {
                c.OnDisappearing();
            }
        }

        public void RenderTab()
        {
            ScrollViewer.Content = _gridLayout;
        }

        /// <summary>
        /// Returns List with every UnitFormField control on the tab, including controls from nested forms for example 
        /// </summary>
        public List<IFormFieldControl> GetAllFields()
        {
            List<IFormFieldControl> allFields = _gridLayout.Children.OfType<IFormFieldControl>().ToList();

            // The containers are copied to a list because AddRange grows allFields, and
            // enumerating allFields itself would throw. Deeper levels come in only through each
            // container's own GetAllFields.
            foreach (var container in allFields.OfType<IFormFieldsContainer>().ToList())
            {
                allFields.AddRange(container.GetAllFields());
            }
            
            return allFields;
        }

        public void Dispose()
        {
            foreach (var field in GetAllFields())
            {
                field.Dispose();
            }
            
            _gridLayout = null;
        }
    }
}

/*
 * Same pattern as the editor toolbar, for the measuring tool: a fixed row of glyph buttons, each
 * with a visibility test and an optional selection test over a MeasurementMenuModel. Loading a
 * WktMeasureViewModel takes its command and subscribes to its OnMenuChanged. Each new state is
 * mapped with GetMenuModel and rendered on the UI thread, and unloading drops both links.
 */
using System;
using System.Collections.Generic;
using LanraVel.Client.Common.Models.Map.Measurement;
using LanraVel.Client.Common.ViewModels.Map;
using LanraVel.Common.Model.Enums.Map;
using Xamarin.Forms;

namespace LanraVel.Client.Common.Views.Controls
{
    /// <summary>
    /// Toolbar of the map measuring tool: shows the buttons that the menu model of the measure's
    /// current state makes visible and sends each button's action to MenuActionCommand.
    /// </summary>
    public class WktMeasurementMenu : ContentView
    {
        public static readonly BindableProperty MenuActionCommandProperty = BindableProperty.Create(nameof(MenuActionCommand), typeof(Command<WktMeasureAction>), typeof(WktMeasurementMenu));

        public Command<WktMeasureAction> MenuActionCommand
        {
            get => (Command<WktMeasureAction>)GetValue(MenuActionCommandProperty);
            set => SetValue(MenuActionCommandProperty, value);
        }

        private readonly List<(Button Button, Func<MeasurementMenuModel, bool> IsVisible, Func<MeasurementMenuModel, bool> IsSelected)> _buttons = new List<(Button, Func<MeasurementMenuModel, bool>, Func<MeasurementMenuModel, bool>)>();
        private readonly StackLayout _layout;
        private WktMeasureViewModel _viewModel;

        public WktMeasurementMenu()
        {
            // End places the toolbar at the bottom of a parent that gives it more height than it
            // needs.
            VerticalOptions = LayoutOptions.End;
            _layout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, Spacing = 8, Padding = new Thickness(10) };
            // The two mode buttons are always shown and only dimmed; the others show by state.
            AddButton("\uF86C", WktMeasureAction.SwitchMeasureMode, m => true, m => m.IsPolylineBtnSelected);
            AddButton("\uF5EE", WktMeasureAction.SwitchSurfaceMode, m => true, m => m.IsPolygonBtnSelected);
            AddButton("\uF067", WktMeasureAction.Ok, m => m.IsAddBtnVisible);
            AddButton("\uF0E2", WktMeasureAction.Back, m => m.IsUndoBtnVisible);
            AddButton("\uF00C", WktMeasureAction.Backup, m => m.IsValidElBtnVisible);
            AddButton("\uF2ED", WktMeasureAction.ResetMeasurement, m => m.IsResetBtnVisible);
            AddButton("\uF00D", WktMeasureAction.Cancel, m => m.IsCloseBtnVisible);
            Content = _layout;
            // Initial render from a default model, before any view model is loaded.
            Render(new MeasurementMenuModel());
        }

        /// <summary>
        /// Unloading first drops the previous subscription; a null viewModel throws on its
        /// MenuActionCommand.
        /// </summary>
        public void LoadViewModel(WktMeasureViewModel viewModel)
        {
            UnloadViewModel();
            _viewModel = viewModel;
            MenuActionCommand = viewModel.MenuActionCommand;
            _viewModel.OnMenuChanged += OnMenuChanged;
            Render(new MeasurementMenuModel());
        }

        public void UnloadViewModel()
        {
            if (_viewModel != null)
                _viewModel.OnMenuChanged -= OnMenuChanged;
            _viewModel = null;
            // Clearing the command turns clicks into no-ops until the next load.
            MenuActionCommand = null;
        }

        private void OnMenuChanged(object sender, WktMeasureState state)
        {
            // Rendering is posted to the main thread, as the state event may arrive from another
            // thread.
            Device.BeginInvokeOnMainThread(() => Render(MeasurementMenuModel.GetMenuModel(state)));
        }

        private void AddButton(string glyph, WktMeasureAction action, Func<MeasurementMenuModel, bool> isVisible, Func<MeasurementMenuModel, bool> isSelected = null)
        {
            var button = new Button { Text = glyph, FontFamily = "FAS" };
            button.SetDynamicResource(StyleProperty, "RoundButtonMedium");
            button.Clicked += (s, e) => MenuActionCommand?.Execute(action);
            _buttons.Add((button, isVisible, isSelected));
            _layout.Children.Add(button);
        }

        private void Render(MeasurementMenuModel model)
        {
            foreach (var (button, isVisible, isSelected) in _buttons)
            {
                button.IsVisible = isVisible(model);
                // A null selection test keeps full opacity; a test returning false dims the button
                // to 0.5, for example the surface button while IsPolygonBtnSelected is false.
                button.Opacity = isSelected == null || isSelected(model) ? 1 : 0.5;
            }
        }
    }
}

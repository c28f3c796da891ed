/*
 * Builds a fixed row of glyph buttons once and shows or hides them from a menu model. Each button
 * is paired with a visibility test and an optional selection test, and Render runs both over every
 * button. LoadViewModel subscribes to the view model's OnMenuChanged and takes its command,
 * UnloadViewModel undoes both, and each state change is turned into a menu model with GetMenuModel
 * and rendered on the UI thread.
 */
using System;
using System.Collections.Generic;
using LanraVel.Client.Common.Models.Map.WktEdition;
using LanraVel.Client.Common.ViewModels.Map;
using LanraVel.Common.Model.Enums.Map;
using Xamarin.Forms;

namespace LanraVel.Client.Common.Views.Controls
{
    /// <summary>
    /// Toolbar of the geometry editor: shows the buttons that the menu model of the editor's
    /// current state makes visible and sends each button's action to MenuActionCommand.
    /// </summary>
    public class WktEditorMenu : ContentView
    {
        public static readonly BindableProperty MenuActionCommandProperty = BindableProperty.Create(nameof(MenuActionCommand), typeof(Command<WktEditorAction>), typeof(WktEditorMenu));

        public Command<WktEditorAction> MenuActionCommand
        {
            get => (Command<WktEditorAction>)GetValue(MenuActionCommandProperty);
            set => SetValue(MenuActionCommandProperty, value);
        }

        /// <summary>
        /// One entry per button, in layout order; a null IsSelected means the button is never
        /// dimmed.
        /// </summary>
        private readonly List<(Button Button, Func<WktEditionMenuModel, bool> IsVisible, Func<WktEditionMenuModel, bool> IsSelected)> _buttons = new List<(Button, Func<WktEditionMenuModel, bool>, Func<WktEditionMenuModel, bool>)>();
        private readonly StackLayout _layout;
        private WktEditorViewModel _viewModel;

        public WktEditorMenu()
        {
            _layout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, Spacing = 8, Padding = new Thickness(10) };
            // Only the three mode buttons pass a selection test, and they are always visible; the
            // rest appear by state.
            AddButton("\uF3C5", WktEditorAction.EditorModeNone, m => true, m => m.IsPinBtnSelected);
            AddButton("\uF5EE", WktEditorAction.EditorModePoly, m => true, m => m.IsPolygonBtnSelected);
            AddButton("\uF86C", WktEditorAction.EditorModeMultiPoly, m => true, m => m.IsPolylineBtnSelected);
            AddButton("\uF060", WktEditorAction.Quit, m => m.IsBackBtnVisible);
            AddButton("\uF065", WktEditorAction.PolygonExtension, m => m.IsExtendPolylineBtnVisible);
            AddButton("\uF067", WktEditorAction.Place, m => m.IsAddBtnVisible);
            AddButton("\uF0E2", WktEditorAction.UndoLastPlaced, m => m.IsUndoBtnVisible);
            AddButton("\uF044", WktEditorAction.ModifyPosition, m => m.IsEditElBtnVisible);
            AddButton("\uF0C4", WktEditorAction.SplitSegment, m => m.IsSplitSegmentBtnVisible);
            AddButton("\uF1F8", WktEditorAction.DeletePosition, m => m.IsDeleteElBtnVisible);
            AddButton("\uF00C", WktEditorAction.ValidatePosition, m => m.IsValidElBtnVisible);
            AddButton("\uF058", WktEditorAction.Validate, m => m.IsValidBtnVisible);
            Content = _layout;
            // A default menu model sets the buttons before any view model is loaded.
            Render(new WktEditionMenuModel());
        }

        /// <summary>
        /// Unloading first keeps the handler from being subscribed twice when a view model is
        /// loaded again; a null viewModel throws here.
        /// </summary>
        public void LoadViewModel(WktEditorViewModel viewModel)
        {
            UnloadViewModel();
            _viewModel = viewModel;
            MenuActionCommand = viewModel.MenuActionCommand;
            _viewModel.OnMenuChanged += OnMenuChanged;
            Render(new WktEditionMenuModel());
        }

        public void UnloadViewModel()
        {
            if (_viewModel != null)
                _viewModel.OnMenuChanged -= OnMenuChanged;
            _viewModel = null;
            // With no command, clicks do nothing, since the click handler uses a null-conditional
            // Execute.
            MenuActionCommand = null;
        }

        private void OnMenuChanged(object sender, WktEditorState state)
        {
            // Marshalled to the main thread so OnMenuChanged may be raised from any thread.
            Device.BeginInvokeOnMainThread(() => Render(WktEditionMenuModel.GetMenuModel(state)));
        }

        private void AddButton(string glyph, WktEditorAction action, Func<WktEditionMenuModel, bool> isVisible, Func<WktEditionMenuModel, bool> isSelected = null)
        {
            var button = new Button { Text = glyph, FontFamily = "FAS" };
            button.SetDynamicResource(StyleProperty, "RoundButtonMedium");
            // Each lambda captures its own action, so a click sends the action given when the
            // button was added.
            button.Clicked += (s, e) => MenuActionCommand?.Execute(action);
            _buttons.Add((button, isVisible, isSelected));
            _layout.Children.Add(button);
        }

        private void Render(WktEditionMenuModel model)
        {
            foreach (var (button, isVisible, isSelected) in _buttons)
            {
                button.IsVisible = isVisible(model);
                // Unselected mode buttons are dimmed: if IsPolygonBtnSelected is true, that button
                // gets opacity 1 and the other two mode buttons 0.5.
                button.Opacity = isSelected == null || isSelected(model) ? 1 : 0.5;
            }
        }
    }
}

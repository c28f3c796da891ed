/*
 * Runs a two-step map creation panel that slides between a list of creation forms and a WKT editor
 * menu. The constructor subscribes to a go-to-step message and to the shared view model's
 * editor-changed event. An editor change loads or unloads the menu, passes the new editor to this
 * view's own listeners, then initialises that editor with a validation callback into the view
 * model. GetContentHeight reports the height of whichever step the view model marks as current.
 */
using System;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Tools.Messages;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.ViewModels.Map;
using LanraVel.Client.Common.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Map
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapCreationWizard : Grid
    {
        #region Properties

        /// <summary>
        /// The locator is read on every access, so each use gets whatever instance it holds at that
        /// moment.
        /// </summary>
        public MapCreationWizardViewModel ViewModel => CrossViewModelLocator.Instance.MapCreationWizardViewModel;

        private WktEditorViewModel _wktEditorViewModel { get; set; }

        #endregion

        #region Events

        public event EventHandler<WktEditorViewModel> WktEditorChanged;

        #endregion

        #region Constructors

        public MapCreationWizard()
        {
            InitializeComponent();
            MessageHelper.FormCreationHelper.RegisterCreationWizardGoToStep(this, OnGoToStep);
            ViewModel.WktEditorChanged += OnWktEditorChanged;
        }

        #endregion

        #region Public methods

        private void OnWktEditorChanged(object sender, WktEditorViewModel newEditorVM)
        {
            // A repeated instance is ignored, so Init is not run twice on the same editor.
            if (newEditorVM == _wktEditorViewModel) return;

            if (_wktEditorViewModel != null)
            {
                _wktEditorViewModel = null;
            }

            // A null editor clears the menu and forwards null, leaving the field null.
            if (newEditorVM == null)
            {
                WktEditorMenu.UnloadViewModel();
                WktEditorChanged?.Invoke(this, null);
                return;
            }

            _wktEditorViewModel = newEditorVM;

            WktEditorMenu.LoadViewModel(_wktEditorViewModel);

            var input = new Models.Map.WktEdition.WktEditionInput
            {
                CanSaveOnCancelPopup = false,
                ChangeTrackerPopupTtl = ResStrings.WktEditorCancel_Creation_Ttl,
                Callback = ViewModel.OnMapWktEditionValidated
            };

            // Listeners are notified before Init runs and before IsViewActive is set.
            WktEditorChanged?.Invoke(this, _wktEditorViewModel);
            _wktEditorViewModel.Init(input);
            _wktEditorViewModel.IsViewActive = true;

        }

        public double GetContentHeight()
        {
            // Step 0 is the forms list; any other step value reports the editor menu height.
            if (ViewModel.CurrentStep == 0) //FormList
            {
                return CreationFormsList.Height;
            }
            else
            {
                return WktEditorMenu.Height;
            }
        }

        #endregion

        #region Private methods

        private void OnGoToStep(int stepIndex)
        {
            var animation = new Animation();
            // For step 1 the list slides from 0 to -Width while the menu slides from +Width to 0;
            // any other index reverses both.
            animation.Add(0, 1, new Animation(
                f =>
                {
                    CreationFormsList.TranslationX = f;
                },
                stepIndex == 1 ? 0 : -RootGrid.Width,
                stepIndex == 1 ? -RootGrid.Width : 0,
                Easing.CubicOut));

            animation.Add(0, 1, new Animation(f => 
                {
                    WktEditorMenu.TranslationX = f;
                },
                stepIndex == 1 ? RootGrid.Width : 0,
                stepIndex == 1 ? 0 : RootGrid.Width,
                Easing.CubicOut));

            // Both animations run at 16 ms per frame, over 400 ms for any step but 0; step 0 gets
            // a length of 0, so the switch back to the list is immediate.
            animation.Commit(this, "StepSwitch", 16, (uint)(stepIndex == 0 ? 0 : 400 ), null, (d, b) =>
            {
            });
        }

        private void Step1ItemTapped(object sender, EventArgs e)
        {
            // Tapping a Frame selects its bound item in ListForms.
            ListForms.SelectedItem = ((Frame)sender).BindingContext;
        }

        #endregion
    }
}

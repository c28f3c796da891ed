/*
 * Sets up a modal map page that edits WKT geometry through a fresh WktEditorViewModel layered on
 * the locator's MapViewModel. The constructor links the map control, tile layers and toolbar to
 * the editor before initializing it with the input. Each appearance resets GPS, restores the
 * stored extent, listens for geolocation messages and loads nearby objects without the one under
 * edit; map moves update the extent and reload them the same way. The editor's EndEdit event
 * clears nearby objects and pops the page. OnDisappearing undoes the subscriptions, nulls the
 * editor and disposes the map control.
 */
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Tools.Messages;
using static LanraVel.Client.Common.Tools.Messages.Message;
using LanraVel.Client.Common.ViewModels.Map;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Common.Model.Map;
using System;
using System.Linq;
using LanraVel.Client.Common.Models.Map.WktEdition;
using Unit.Common.Model.Map.Layers.Tile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace LanraVel.Client.Common.Views.Map
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapWktEditorPage : ContentPage
    {
        /// <summary>
        /// The default is one WktEditionMenuModel instance, created once when the property is
        /// registered.
        /// </summary>
        public static readonly BindableProperty MenuModelProperty = BindableProperty.Create(nameof(MenuModel), typeof(WktEditionMenuModel), typeof(Controls.WktEditorMenu), defaultValue: new WktEditionMenuModel(), defaultBindingMode: BindingMode.OneWay);

        public WktEditionMenuModel MenuModel
        {
            get => (WktEditionMenuModel)GetValue(MenuModelProperty);
            set => SetValue(MenuModelProperty, value);
        }

        public MapViewModel ViewModel { get; } = CrossViewModelLocator.Instance.MapViewModel;
        public WktEditorViewModel WktEditorViewModel { get; set; } = new WktEditorViewModel();

        private double _allocatedWidth;

        public MapWktEditorPage(WktEditionInput wktEditionInput)
        {
            // Set before InitializeComponent so the XAML bindings resolve against MapViewModel as
            // soon as they are created.
            BindingContext = ViewModel;

            InitializeComponent();
			
            MapControl.WktEditorViewModel = WktEditorViewModel;
            MapControl.MapMoved += OnMapMoved;

            // A non-Google type gets a tile layer whose Id comes from ToGuid. The loop below
            // relies on that Id to skip a selected layer that is already shown.
            if (ViewModel.SelectedNativeMapType != Unit.Common.Model.Map.Layers.Tile.TileLayerType.Google)
            {
                MapControl.AddTileLayer(new MapLayerModel { Id = ViewModel.SelectedNativeMapType.ToGuid(), TileType = ViewModel.SelectedNativeMapType });
            }

            // For example, a selected layer whose Id matches the native layer added above is
            // skipped, so no tile layer is added twice.
            foreach (MapLayerModel selectedMapLayer in ViewModel.MapLayers.Where(m => m.IsSelected && MapControl.TileLayers.All(l => l.Id != m.Id)))
            {
                MapControl.AddTileLayer(selectedMapLayer);
            }

            ToolbarMenu.LoadViewModel(WktEditorViewModel);

            // Subscribed before Init, so an EndEdit raised while initializing still closes the
            // page.
            WktEditorViewModel.EndEdit += OnEndEdit;
            WktEditorViewModel.Init(wktEditionInput);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The first argument is the activation flag, as in GPS_OnClicked, so GPS tracking
            // starts off on every appearance.
            ViewModel.UpdateGpsActivation(false, false);
            ViewModel.LoadViewModel();

            MapControl.SetEnvelope(ViewModel.MapExtent);

            MessageHelper.MapMessageHelper.RegisterGeolocatorChanged(this, OnGeolocatorChanged);

            WktEditorViewModel.IsViewActive = true;
            ViewModel.IsInitialized = true;

            var zoneToExclude = default(System.Collections.Generic.List<Guid>);
            // The list stays null when nothing is being edited. Otherwise it holds the edited
            // object's Id, so the load below leaves that object out.
            if (WktEditorViewModel.CurrentlyEditingObjectId != null)
                zoneToExclude = new System.Collections.Generic.List<Guid>() { WktEditorViewModel.CurrentlyEditingObjectId.Value };
            await ViewModel.LoadNearbyMapObjects(true, zoneToExclude);
            // Runs after the nearby objects have loaded, so the sight label is placed once the
            // await completes.
            EnsureSightPosition();
        }

        protected override void OnDisappearing()
        {
            // Unsubscribing happens before WktEditorViewModel is nulled, because OnMapMoved and
            // the geolocation handler read it.
            MessageHelper.Unregister(this);

            WktEditorViewModel.IsViewActive = false;
            WktEditorViewModel.EndEdit -= OnEndEdit;

            MapControl.MapMoved -= OnMapMoved;

            ToolbarMenu.UnloadViewModel();
            WktEditorViewModel = null;
            MapControl.WktEditorViewModel = null;
            MapControl.Dispose();
            
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press. The page closes only through OnEndEdit.
            WktEditorViewModel.ValidateGeometries();
            return true;
        }

        private async void OnEndEdit(object sender, EventArgs e)
        {
            ViewModel.ClearNearByObjects();
            await NavigationManager.Shell.Navigation.PopModalAsync();
        }

        private async void OnMapMoved(object sender, Unit.Common.Model.Map.MapExtent e)
        {
            // Map moves that arrive after OnDisappearing marked the view inactive are dropped.
            if (!WktEditorViewModel.IsViewActive)
            {
                return;
            }

            // Extents reported while the control is still moving to a region are ignored unless
            // GPS is driving the move.
            if (MapControl.IsMovingToRegion && !ViewModel.IsGpsActivated)
            {
                return;
            }

            // The stored extent is what OnAppearing restores the next time the page appears.
            ViewModel.MapExtent = e;

            var zoneToExclude = default(System.Collections.Generic.List<Guid>);
            if (WktEditorViewModel.CurrentlyEditingObjectId != null)
                zoneToExclude = new System.Collections.Generic.List<Guid>() { WktEditorViewModel.CurrentlyEditingObjectId.Value };
            await ViewModel.LoadNearbyMapObjects(false, zoneToExclude);
        }

        private void OnGeolocatorChanged(GeolocatorChangedMessage geolocatorChangedMessage)
        {
            // Position updates move the map only while the page is visible and GPS is on.
            if (!IsVisible || !ViewModel.IsGpsActivated || geolocatorChangedMessage == null)
            {
                return;
            }

            MapControl.MoveTo(geolocatorChangedMessage.MapCoordinates, geolocatorChangedMessage.ZoomToPosition);
        }

        private void GPS_OnClicked(object sender, EventArgs e)
        {
            ViewModel.UpdateGpsActivation(!ViewModel.IsGpsActivated, true);
        }

        private void SetMapExtent()
        {
            var mapExtent = ViewModel.MapExtent;

            ApplyMapExtentOffset(mapExtent);

            MapControl.SetEnvelope(mapExtent);
        }

        private void ApplyMapExtentOffset(Unit.Common.Model.Map.MapExtent mapExtent)
        {
            const double sideOffsetInPercent = 5;
            // Example: a toolbar 100 high over a map 800 high gives 12.5, so the bottom offset is
            // 17.5 and the other sides are 5.
            var menuOffsetInPercent = ToolbarMenu.Height / MapControl.Height * 100;

            mapExtent.ApplyPercentOffset(topOffset: sideOffsetInPercent,
                                         leftOffset: sideOffsetInPercent,
                                         bottomOffset: menuOffsetInPercent + sideOffsetInPercent,
                                         rightOffset: sideOffsetInPercent);
        }

        private void EnsureSightPosition()
        {
            var safeInsets = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<iOS>());

            // Shifts the label horizontally by half the difference of the safe-area insets.
            // Example: width 400, left inset 44, right 0 gives 200 - 15 + 22 = 207.
            RelativeLayout.SetXConstraint(SightLbl, Constraint.RelativeToParent(p => p.Width / 2 - 15 - (safeInsets.Right - safeInsets.Left) / 2));
            RelativeLayout.SetYConstraint(SightLbl, Constraint.RelativeToParent(p => p.Height / 2 - 15 - (safeInsets.Bottom- safeInsets.Top) / 2));
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Only width changes, such as a rotation, reposition the sight and reapply the extent.
            // Height-only changes skip this.
            if (_allocatedWidth != width)
            {
                _allocatedWidth = width;
                EnsureSightPosition();
                SetMapExtent();
            }
        }
    }
}

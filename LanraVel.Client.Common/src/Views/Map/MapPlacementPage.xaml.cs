/*
 * Shows a map control driven by the placement view model and the shared map view model. The
 * constructor subscribes to location messages and user gestures, then adds the selected base tile
 * layer and any selected overlay layers. OnAppearing restores the stored extent, marks the view
 * active and loads nearby objects. OnDisappearing hands the extent back to the shared map view
 * model and disposes the control. Map moves update the extent and reload objects only while the
 * view is active.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static LanraVel.Client.Common.Tools.Messages.MessageHelper;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.ViewModels.Map;
using LanraVel.Client.Common.ViewModels.Map.Placement;
using LanraVel.Client.Common.Tools.Messages;
using Unit.Common.Model.Map.Layers.Tile;
using LanraVel.Common.Model.Map;
using System.Linq;
using Unit.Common.Model.Map;

namespace LanraVel.Client.Common.Views.Map
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapPlacementPage : ContentPage, ISelvedexPage<MapPlacementViewModel>
    {
        #region Properties
        public new INavigationViewModel NavigationViewModel => ViewModel;
        public MapPlacementViewModel ViewModel { get; } = CrossViewModelLocator.Instance.MapPlacementViewModel;
        public MapViewModel MapViewModel { get; } = CrossViewModelLocator.Instance.MapViewModel;
        #endregion

        #region Constructors
        public MapPlacementPage()
        {
            InitializeComponent();

            // Location updates recenter the map only while the page is visible and GPS following
            // is on; a null message is ignored.
            MapMessageHelper.RegisterGeolocatorChanged(this, (geolocatorChangedMessage) =>
            {
                if (!this.IsVisible ||
                    !this.ViewModel.IsGpsActivated ||
                    geolocatorChangedMessage == null)
                    return;

                this.MapControl.MoveTo(geolocatorChangedMessage.MapCoordinates, geolocatorChangedMessage.ZoomToPosition);
            });

            // Any user pan or zoom turns GPS following off, so the next location update does not
            // pull the map back.
            this.MapControl.MapUserGesture += (s, e) =>
            {
                this.ViewModel.UpdateGpsActivation(false, false);
            };

            this.MapControl.MapMoved += OnMapMoved;

            if (this.MapViewModel.SelectedNativeMapType != TileLayerType.None)
            {
                this.MapControl.AddTileLayer(new MapLayerModel()
                {
                    Id = this.MapViewModel.SelectedNativeMapType.ToGuid(),
                    TileType = this.MapViewModel.SelectedNativeMapType
                });
            }

            // A selected layer whose Id is already on the control is skipped, so a layer is never
            // added twice.
            foreach (var selectedLayer in this.MapViewModel.MapLayers.Where(m => m.IsSelected &&
                this.MapControl.TileLayers.All(l => l.Id != m.Id)))
            {
                this.MapControl.AddTileLayer(selectedLayer);
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                this.MapControl.SetEnvelope(this.ViewModel.MapExtent);
            }
        }
        #endregion

        #region Protected
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            this.MapControl.SetEnvelope(this.ViewModel.MapExtent);

            this.ViewModel.IsViewActive = true;
            this.ViewModel.IsInitialized = true;

            await this.ViewModel.LoadNearbyMapObjects(true);
        }

        protected override void OnDisappearing()
        {
            this.ViewModel.IsViewActive = false;

            // Copies the extent back so the shared map view model holds the area last shown here.
            this.MapViewModel.MapExtent = this.ViewModel.MapExtent;

            this.MapControl.Dispose();

            base.OnDisappearing();
        }
        #endregion

        #region Private
        private async void OnMapMoved(object sender, MapExtent e)
        {
            if (!this.ViewModel.IsViewActive)
                return;

            // Programmatic region moves are ignored unless GPS following is on, so they neither
            // overwrite the stored extent nor trigger a reload.
            if (this.MapControl.IsMovingToRegion && !this.ViewModel.IsGpsActivated)
                return;

            this.ViewModel.MapExtent = e;

            await this.ViewModel.LoadNearbyMapObjects(false);
        }

        private void GPS_OnClicked(object sender, EventArgs e)
        {
            // Toggles GPS following, passing true as the second argument where the gesture handler
            // passes false.
            this.ViewModel.UpdateGpsActivation(!this.ViewModel.IsGpsActivated, true);
        }

        #endregion
    }
}

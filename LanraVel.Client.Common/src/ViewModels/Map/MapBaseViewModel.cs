/*
 * Base view model for a map screen. It holds the map state: extent, interaction and label modes,
 * the points of the shape being drawn, and the list of nearby objects. UpdateGpsActivation polls
 * the device location in a loop and broadcasts each fix as a message. LoadNearbyMapObjects merges
 * repository results into SelvedexObjects under the device's item cap and raises
 * SelvedexObjectsCollectionChanged with what was added and removed. Both polling methods wait
 * until IsInitialized is true, so a derived class must set it. Commands either raise events for
 * the view or toggle label flags and save them to the user.
 */
using Newtonsoft.Json.Linq;
using LanraVel.Client.Common.Domain;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Repositories.Interfaces;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.Tools.Messages;
using static LanraVel.Client.Common.Tools.Messages.Message;
using LanraVel.Common;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.Map;
using Syncfusion.DataSource.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Unit.Client.Common.Map.Control;
using Unit.Common.Framework;
using Unit.Common.Model.Map;
using Unit.Common.Model.Map.Layers.Tile;
using Unit.Common.Model.Map.MapElements;
using Unit.Common.Model.Map.MapObjects;
using Unit.Common.Model.Map.Shapes;
using Unit.Common.Tools.Map.Coordinates;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using MapMessageHelper = LanraVel.Client.Common.Tools.Messages.MessageHelper.MapMessageHelper;

namespace LanraVel.Client.Common.ViewModels.Map
{
    public abstract class MapBaseViewModel : BaseViewModel, INavigationViewModel
    {
        #region Events

        /// <summary>
        /// Subscribers get the added and removed items rather than the whole list.
        /// LoadNearbyMapObjects raises it only when something changed, and ClearNearByObjects
        /// raises it with a single boolean argument.
        /// </summary>
        public event EventHandler<NotifyCollectionUpdatedEventArgs> SelvedexObjectsCollectionChanged;

        protected void InvokeSelvedexObjectsChanged(NotifyCollectionUpdatedEventArgs e)
        {
            SelvedexObjectsCollectionChanged?.Invoke( this, e );
        }

        public event EventHandler OpenShapeLabelExecuted;
        public event EventHandler CloseAllWizardsExecuted;

        #endregion

        #region Properties

        protected readonly ISelvedexObjectSummaryRepository _selvedexObjectSummaryRepository;
        /// <summary>
        /// Builds a new list sorted by Order on every get, so reordering the returned list does not
        /// change MyDevice.MapLayers.
        /// </summary>
        public List<MapLayerModel> MapLayers => MyDevice.MapLayers.OrderBy( w => w.Order ).ToList()!;

        public List<IMapShape> MapElements { get; set; } = new List<IMapShape>();
        /// <summary>
        /// Vertices of the shape being drawn. GetDrawingCenterCoordinates, GetDrawingPolygon and
        /// GetDrawingPolyline all read this same list.
        /// </summary>
        public List<UnitPoint> DrawingPositions { get; set; } = new List<UnitPoint>();

        public Command OpenShapeLabelCommand { get; set; }
        public Command CloseAllWizardsCommand { get; set; }
        public Command<MapLabelMode> MapLabelChangeCommand { get; set; }
        public Command<MapInteractionMode> MapInteractionModeChangeCommand { get; set; }



        /// <summary>
        /// UpdateGpsActivation and LoadNearbyMapObjects wait in 250 ms steps until this is true, so
        /// they hang if it is never set.
        /// </summary>
        private bool _isInitialized = false;

        public bool IsInitialized
        {
            get => _isInitialized;
            set => Set( ref _isInitialized, value );
        }

        private bool _isPlacingPoint = false;

        public bool IsPlacingPoint
        {
            get => _isPlacingPoint;
            set => Set( ref _isPlacingPoint, value );
        }

        private TileLayerType _selectedNativeMapType;

        public TileLayerType SelectedNativeMapType
        {
            get => _selectedNativeMapType;
            set => Set( ref _selectedNativeMapType, value );
        }

        protected MapInteractionMode _mapInteractionMode;

        public MapInteractionMode MapInteractionMode
        {
            get => _mapInteractionMode;
            set => Set( ref _mapInteractionMode, value );
        }

        /// <summary>
        /// Flag combination that starts as All. OnMapLabelChangeExecuted toggles it bit by bit.
        /// </summary>
        protected MapLabelMode _mapLabelMode = MapLabelMode.All;

        public MapLabelMode MapLabelMode
        {
            get => _mapLabelMode;
            set => Set( ref _mapLabelMode, value );
        }

        private string _title = Constants.AppName;

        public string Title
        {
            get => _title;
            set => Set( ref _title, value );
        }

        /// <summary>
        /// Stays null until assigned or until GetCenterCoordinates fills in the default.
        /// LoadNearbyMapObjects returns early while it is null and otherwise queries around its
        /// center.
        /// </summary>
        private MapExtent _mapExtent;

        public MapExtent MapExtent
        {
            get => _mapExtent;
            set => Set( ref _mapExtent, value );
        }

        /// <summary>
        /// In this class, only LoadNearbyMapObjects and ClearNearByObjects change this list. Its
        /// count counts against MyDevice.MapItemsCount.
        /// </summary>
        public List<SelvedexObjectSummary> SelvedexObjects { get; } = new List<SelvedexObjectSummary>();

        private bool _isGpsActivated = false;

        /// <summary>
        /// Only UpdateGpsActivation sets this, and it is also the condition of that method's
        /// polling loop.
        /// </summary>
        public bool IsGpsActivated
        {
            get => _isGpsActivated;
            private set => Set( ref _isGpsActivated, value );
        }

        private bool _isShowingLocation = false;

        public bool IsShowingLocation
        {
            get => _isShowingLocation;
            set => Set( ref _isShowingLocation, value );
        }

        private SelvedexObjectSummary _selectObject;

        public SelvedexObjectSummary SelectedObject
        {
            get => _selectObject;
            set => Set( ref _selectObject, value );
        }

        /// <summary>
        /// Created on each GPS activation and cancelled on deactivation. It is the token passed to
        /// every location request.
        /// </summary>
        private CancellationTokenSource _locationCancellationTokenSource;
        /// <summary>
        /// Each LoadNearbyMapObjects call cancels the previous source and replaces it, so an older
        /// call that resumes after its await sees cancellation and drops its result.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        #endregion

        #region Constructors

        /// <summary>
        /// The two parameterless commands only raise events, so what they do depends on the
        /// subscribers.
        /// </summary>
        public MapBaseViewModel( ISelvedexObjectSummaryRepository selvedexObjectSummaryRepo )
        {
            _selvedexObjectSummaryRepository = selvedexObjectSummaryRepo;

            OpenShapeLabelCommand = new Command( () =>
            {
                OpenShapeLabelExecuted?.Invoke( this, new EventArgs() );
            } );

            CloseAllWizardsCommand = new Command( () =>
            {
                CloseAllWizardsExecuted?.Invoke( this, new EventArgs() );
            } );

            MapLabelChangeCommand = new Command<MapLabelMode>( OnMapLabelChangeExecuted );
            MapInteractionModeChangeCommand = new Command<MapInteractionMode>( OnMapInteractionModeChangeExecuted );
        }

        #endregion

        #region Methods

        public virtual void LoadViewModel()
        {
            // Falls back to All when MyUser is null or gives no value.
            MapLabelMode = MyUser?.MapLabelMode ?? MapLabelMode.All;
        }

        public UnitPoint GetCenterCoordinates()
        {
            // Side effect: a missing extent is set to the default, which raises a change
            // notification and lets later LoadNearbyMapObjects calls go ahead.
            if ( MapExtent == null )
            {
                MapExtent = Constants.Map.Switzerland;
            }

            return new UnitPoint( MapExtent.CenterX, MapExtent.CenterY );
        }

        public UnitPoint GetDrawingCenterCoordinates()
        {
            // Drawing center only makes sense while creating a line or area; any other mode throws
            // instead of returning a point.
            if ( _mapInteractionMode != MapInteractionMode.AreaCreation && _mapInteractionMode != MapInteractionMode.LineCreation )
            {
                throw new NotSupportedException();
            }

            return MapCoordinatesHelper.GetCenter( DrawingPositions );
        }

        public UnitPolygon GetDrawingPolygon()
        {
            // Unlike GetDrawingCenterCoordinates, a mismatched mode returns null here rather than
            // throwing.
            if ( MapInteractionMode != MapInteractionMode.AreaCreation )
            {
                return null;
            }

            return new UnitPolygon( DrawingPositions );
        }

        /// <summary>
        /// Returns null outside line creation, as GetDrawingPolygon does for areas.
        /// </summary>
        public UnitPolyline GetDrawingPolyline()
        {
            if ( MapInteractionMode != MapInteractionMode.LineCreation )
            {
                return null;
            }

            return new UnitPolyline( DrawingPositions );
        }

        /// <summary>
        /// Callers cannot await this async void method, so every failure after the start is handled
        /// inside it. Activating twice returns at once while IsGpsActivated is already true.
        /// Task.Yield returns control to the caller before the wait for initialization.
        /// </summary>
        public async void UpdateGpsActivation( bool activation, bool zoomToPosition = false )
        {
            if ( IsGpsActivated && activation )
            {
                return;
            }

            await Task.Yield();

            while ( !IsInitialized )
            {
                await Task.Delay( 250 );
            }

            // Deactivation cancels the token used by the location request and clears the flag,
            // which ends the while loop below.
            if ( !activation )
            {
                if ( _locationCancellationTokenSource != null )
                {
                    if ( _locationCancellationTokenSource.Token.CanBeCanceled )
                    {
                        _locationCancellationTokenSource.Cancel();
                    }
                }

                IsGpsActivated = false;
                return;
            }

            try
            {
                // Both flags stay false unless every permission step below succeeds.
                IsShowingLocation = false;
                IsGpsActivated = false;

                var status = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
                // A Denied status triggers one request, and a second Denied ends the method
                // silently. Disabled shows an alert instead.
                if ( status == PermissionStatus.Denied )
                {
                    status = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
                    if ( status == PermissionStatus.Denied )
                    {
                        return;
                    }
                }

                if ( status == PermissionStatus.Disabled )
                {
                    await DialogHelper.DisplayAlert( ResStrings.GpsSystemFailed_Ttl, ResStrings.GpsSystemFailed_Msg, ResStrings.Ok_Btn );
                    return;
                }

                // A further request runs for every other status, and only Granted lets polling
                // start.
                var newStatus = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
                if ( newStatus != PermissionStatus.Granted )
                {
                    return;
                }

                IsShowingLocation = true;
                IsGpsActivated = true;

                _locationCancellationTokenSource = new CancellationTokenSource();

                // Each pass waits for one location request, up to the timeout constant, and then
                // 2500 ms before the next one.
                while ( IsGpsActivated )
                {
                    var location = await Geolocation.GetLocationAsync( new GeolocationRequest( GeolocationAccuracy.Best, Constants.Map.GeolocationRequestTimeout ), _locationCancellationTokenSource.Token );

                    if ( _locationCancellationTokenSource.IsCancellationRequested )
                    {
                        return;
                    }
                    if ( location != null )
                    {
                        // UnitPoint takes longitude first, then latitude. zoomToPosition is
                        // cleared after the first fix, so the map zooms at most once per
                        // activation.
                        MapMessageHelper.SendGeolocatorChanged( new GeolocatorChangedMessage( new UnitPoint( location.Longitude, location.Latitude ), zoomToPosition ) );
                        zoomToPosition = false;
                    }

                    await Task.Delay( 2500 );
                }

            }
            catch
            {
                // Any exception, including one thrown inside the polling loop, ends polling and
                // shows the same alert as a disabled location service.
                await DialogHelper.DisplayAlert( ResStrings.GpsSystemFailed_Ttl, ResStrings.GpsSystemFailed_Msg, ResStrings.Ok_Btn );
            }
        }

        /// <summary>
        /// Example without force: current {A,B,C}, repository {B,C,D,E}, MapItemsCount 4. New ids
        /// are {D,E}, the excess is 3+2-4 = 1, A is removed, and D and E are added, giving
        /// {B,C,D,E}. With MapItemsCount 10 the excess is -5, A stays, and the list becomes
        /// {A,B,C,D,E}. With force, every current object is removed and all fetched objects are
        /// added again.
        /// </summary>
        public async Task LoadNearbyMapObjects( bool force = false, List<Guid> ignoreObjects = null)
        {
            // Also waits for the application view model, not just this one.
            while ( !IsInitialized || !CrossViewModelLocator.Instance.ApplicationViewModel.IsInitialized )
            {
                await Task.Delay( 250 );
            }

            if ( MapExtent == null )
            {
                return;
            }

            if ( _cancellationTokenSource != null )
            {
                if ( _cancellationTokenSource.Token.CanBeCanceled )
                {
                    try
                    {
                        _cancellationTokenSource.Cancel();
                    }
                    catch ( Exception ex )
                    {
                        AppCenterManager.Instance.Report( ex, null, nameof( LoadNearbyMapObjects ) );
                    }
                }
            }

            _cancellationTokenSource = new CancellationTokenSource();
            var ct = _cancellationTokenSource.Token;

            try
            {
                if ( ct.IsCancellationRequested )
                {
                    return;
                }

                var newObjects = await _selvedexObjectSummaryRepository.GetNearestObjectSummaries( new UnitPoint( MapExtent.CenterX, MapExtent.CenterY ) );

                // A newer call cancels this token, so a result that arrives late is thrown away
                // instead of merged.
                if ( ct.IsCancellationRequested )
                {
                    return;
                }

                var currentObjectIds = SelvedexObjects.Select( o => o.Id ).ToList();
                var newObjectIds = newObjects.Select( o => o.Id ).ToList();

                IList<Guid> newObjectIds2;
                if ( !force )
                {
                    newObjectIds2 = newObjectIds.Except( currentObjectIds ).ToList();    // we only consider for new objects the ones that actually were added in the corresponding meters range.
                }
                else
                {
                    newObjectIds2 = newObjectIds;
                }

                // A positive value means the list would exceed the device cap. Only then, or with
                // force, are objects dropped.
                var excesosObjcts = currentObjectIds.Count + newObjectIds2.Count - MyDevice.MapItemsCount;

                List<SelvedexObjectSummary> removedObjects = new List<SelvedexObjectSummary>();

                //we need to check if the max value will be exceeted.
                if ( ( excesosObjcts > 0 ) | force )
                {
                    IList<Guid> objectIdsToRemove;

                    if ( !force )
                    {
                        objectIdsToRemove = currentObjectIds.Except( newObjectIds ).ToList();  // we only consider for removed objects the ones that actually were left in the corresponding meters range.
                    }
                    else
                    {
                        objectIdsToRemove = currentObjectIds;
                    }

                    foreach ( var objectIdToRemove in objectIdsToRemove )
                    {
                        var objectToRemove = SelvedexObjects.FirstOrDefault( o => o.Id == objectIdToRemove );
                        if ( objectToRemove != null )
                        {
                            removedObjects.Add( objectToRemove );
                            SelvedexObjects.Remove( objectToRemove );
                        }
                    }
                }

                // Objects with a latitude or longitude of exactly 0 are never added.
                var effectiveNewObjects = newObjects.Where( o => newObjectIds2.Contains( o.Id ) && o.Latitude != 0 && o.Longitude != 0 ).ToList();

                if ( ignoreObjects != null )
                {
                    // The ignore filter runs after removal, so with force an ignored object that
                    // was displayed is removed and not added back.
                    effectiveNewObjects = effectiveNewObjects.Where( o => !ignoreObjects.Contains( o.Id ) ).ToList();
                }

                SelvedexObjects.AddRange( effectiveNewObjects );

                // No event when nothing was added or removed.
                if ( ( effectiveNewObjects.Count == 0 ) && ( removedObjects.Count == 0 ) )
                {
                    return;
                }

                InvokeSelvedexObjectsChanged( new NotifyCollectionUpdatedEventArgs( effectiveNewObjects, removedObjects ) );

            }
            catch ( TaskCanceledException )
            {
                return;
            }
            catch ( Exception ex )
            {
                AppCenterManager.Instance.Report( ex, null, nameof( LoadNearbyMapObjects ) );
            }
        }

        public void ClearNearByObjects()
        {
            SelvedexObjects.Clear();
            // Raises the event with only a boolean argument, not with lists of removed items.
            InvokeSelvedexObjectsChanged( new NotifyCollectionUpdatedEventArgs( true ) );
        }

        /// <summary>
        /// HasFlag is true only when every bit of mapLabel is set. Then those bits are cleared;
        /// otherwise all of them are set. Example: current 0b011 with argument 0b001 gives 0b010,
        /// and argument 0b100 gives 0b111. The new mode is kept in memory even if saving fails,
        /// because every exception is swallowed.
        /// </summary>
        private async void OnMapLabelChangeExecuted( MapLabelMode mapLabel )
        {
            try
            {
                if ( MapLabelMode.HasFlag( mapLabel ) )
                {
                    MapLabelMode = MapLabelMode & ~mapLabel;
                }
                else
                {
                    MapLabelMode = MapLabelMode | mapLabel;
                }
                MyUser!.MapLabelMode = MapLabelMode;
                await UserManager.Instance.SaveUserAndDevice( false );
            }
            catch
            {
                /* Do nothing */
            }
        }

        /// <summary>
        /// Sets the mode and then sends a reset-drawing message, so listeners reset the shape in
        /// progress on every mode change.
        /// </summary>
        private void OnMapInteractionModeChangeExecuted( MapInteractionMode mapInteractionMode )
        {
            MapInteractionMode = mapInteractionMode;
            MapMessageHelper.SendResetDrawingShape();
        }
        #endregion
    }
}

/*
 * Code-behind for the map page. The constructor binds to the shared MapViewModel, subscribes to
 * map-control and view-model events, and registers messenger handlers. The page then shows or
 * hides its panels (map materials menu, toolbox, creation wizard, object preview, shape label
 * frame) by animating their TranslationY, and each toggle writes ViewModel.PopupOpened, a flag all
 * the panels share. On appearing it waits for the view model to initialize, restores the extent
 * and tile layers, reloads nearby objects and reselects the kept object. On disappearing it closes
 * WKT modes and saves the extent so the next appearance can restore it.
 */
using Sharpnado.Shadows;
using Syncfusion.SfComboBox.XForms;
using Syncfusion.SfComboBox.XForms.DataSource;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using MVVM = GalaSoft.MvvmLight.Messaging;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Tools.Messages;
using static LanraVel.Client.Common.Tools.Messages.MessageHelper;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.ViewModels.Map;
using LanraVel.Client.Common.Views.Controls;
using LanraVel.Common.Framework.Model;
using LanraVel.Common.Model.Map;
using Unit.Common.Model.Map.Layers.Tile;
using LanraVel.Client.Common.Domain;
using Unit.Common.Model.Map;
using Unit.Common.Model.Map.MapElements;
using Unit.Common.Tools.Map;
using LanraVel.Client.Common.Models.Map.WktEdition;

namespace LanraVel.Client.Common.Views.Map
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapPage : SelvedexBasePage, ISelvedexPage
    {
        #region Constructor, fields, properties
        /// <summary>
        /// Exposes the same instance as ViewModel to satisfy ISelvedexPage.
        /// </summary>
        public INavigationViewModel NavigationViewModel => ViewModel;
        public MapViewModel ViewModel { get; private set; }
        

        // wkt editor VM
        private WktEditorViewModel _wktEditionViewModel = null;
        /// <summary>
        /// Holds the measure view model whose EndMeasure is currently handled, so
        /// OnWktMeasureVMChanged can tell a repeat notification from a new one and unhook the old
        /// instance.
        /// </summary>
        private WktMeasureViewModel _wktMeasureViewModel = null;
        /// <summary>
        /// Read from the locator on every access rather than stored in a field.
        /// </summary>
        private MapCreationWizardViewModel MapCreationWizardViewModel => CrossViewModelLocator.Instance.MapCreationWizardViewModel;

        // toggle attributes
        private bool _isMapMaterialOpened = false;

        /// <summary>
        /// BindingContext is set before InitializeComponent so XAML bindings resolve against the
        /// view model from the start; the handlers on CreationWizardFrame and MapControl can only
        /// be attached after InitializeComponent has created those named controls.
        /// </summary>
        public MapPage()
        {
            // Content is drawn under the iOS safe-area insets; SetWatermarkLabel offsets the
            // watermark by those insets itself.
            On<iOS>().SetUseSafeArea(false);

            ViewModel = CrossViewModelLocator.Instance.MapViewModel;
            BindingContext = ViewModel;

            InitializeComponent();

            RegisterMessages();

            CreationWizardFrame.WktEditorChanged += OnCreationWizardWktEditorChanged;
            ViewModel.WktEditionVMChanged += OnWktEditionVMChanged;
            ViewModel.WktMeasureVMChanged += OnWktMeasureVMChanged;

            MapControl.MapShapeSelected += OnMapShapeSelected;
            MapControl.MapShapeDeselected += OnMapShapeDeselected;
            // Any manual pan or zoom turns GPS following off, so the next position message no
            // longer recentres the map.
            MapControl.MapUserGesture += (s, e) =>
            {
                ViewModel.UpdateGpsActivation(false, false);
            };
            MapControl.MapMoved += OnMapMoved;

            ViewModel.OpenShapeLabelExecuted += OnOpenShapeLabelExecuted;
            ViewModel.CloseAllWizardsExecuted += OnCloseAllWizardsExecuted;
            MapControl.WktEditionActivated += OnWktEditionActivated;
        }

        /// <summary>
        /// The cast assumes every selectable shape is a SelvedexObjectSummary; any other IMapShape
        /// throws InvalidCastException. Shapes being edited are ignored so editing does not open
        /// the preview.
        /// </summary>
        private void OnMapShapeSelected(object sender, IMapShape e)
        {
            if (e.IsEditing) { return; }
            OnOpenObjectPreview((SelvedexObjectSummary)e);
        }

        /// <summary>
        /// While a shape is being edited or a WKT menu is active, the preview is left as it is;
        /// otherwise it closes, which also clears SelectedObject.
        /// </summary>
        private void OnMapShapeDeselected(object sender, IMapShape e)
        {
            if (e.IsEditing || ViewModel.IsWktMenuActive()) { return; }
            ToggleObjectPreview(false);
        }

        /// <summary>
        /// Registers messenger handlers with this page as the recipient.
        /// </summary>
        private void RegisterMessages()
        {
            MapMessageHelper.RegisterGeolocatorChanged(this, (geolocatorChangedMessage) =>
            {
                // Position updates move the map only while the page is visible and GPS following
                // is on, and they use the zoom flag carried in the message.
                if (!IsVisible || !ViewModel.IsGpsActivated) { return; }
                MapControl.MoveTo(geolocatorChangedMessage.MapCoordinates, geolocatorChangedMessage.ZoomToPosition);
            });

            MapMessageHelper.RegisterMeasureBoxToggle(this, ToggleToolbox);

            // A single boolean opens or closes the creation wizard.
            MapMessageHelper.RegisterToggleCreationWizard(this, o => ToggleCreationWizard(o));

            FormCreationHelper.RegisterCreationWizardGoToStep(this, i => ToggleCreationWizard(true, i));

            MapMessageHelper.RegisterToggleEditionWizard(this, ToggleEditionWizard);

            MapMessageHelper.RegisterSelectedObjectUpdated(this, OnSelectedObjectUpdated);

            // A deletion closes the preview only when the deleted id matches the selected shape;
            // calling OnSelectedObjectUpdated with no id takes its close branch.
            FormDataMessageHelper.RegisterSelvedexObjectDeleted(this, (id) => { if (MapControl.SelectedMapShape?.Id == id) OnSelectedObjectUpdated(); });
        }

        private void OnWktEditionActivated(object sender, bool e)
        {
            EnsureSightPosition();
        }
        #endregion

        #region Life cycle events

        /// <summary>
        /// async void, so the wait and the loading below run after base.OnAppearing returns. The
        /// loop polls every 250 ms and has no timeout.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            while (!ViewModel.IsInitialized)
                await Task.Delay(250);

            // page opened while wkt menu active : the user navigated to map but still has a wkt menu opened, don't do anything
            if (ViewModel.IsWktMenuActive() )
            {
                return;
            }

            // Restores the extent saved in OnDisappearing or OnMapMoved.
            MapControl.SetEnvelope(ViewModel.MapExtent);
            // Layers are rebuilt only when the map has none, so returning to the page keeps the
            // current layer stack. The native base map is added first, then each selected layer
            // whose Id is not already on the map.
            if (!MapControl.TileLayers.Any())
            {
                if (ViewModel.SelectedNativeMapType != 0)
                {
                    MapControl.AddTileLayer(new MapLayerModel
                    {
                        Id = ViewModel.SelectedNativeMapType.ToGuid(),
                        TileType = ViewModel.SelectedNativeMapType
                    });
                }

                foreach (var mapLayer in ViewModel.MapLayers.Where(m => m.IsSelected && MapControl.TileLayers.All(l => l.Id != m.Id)))
                {
                    MapControl.AddTileLayer(mapLayer);
                }
            }

            // After nearby objects load, the kept SelectedObject, possibly null, is selected again
            // on the map.
            await ViewModel.LoadNearbyMapObjects(true);
            MapControl.SelectMapShape(ViewModel.SelectedObject);

            // Reopens the preview for a kept selection; otherwise makes sure it is closed, which
            // also clears SelectedObject.
            if (ViewModel.SelectedObject != null)
            {
                OnOpenObjectPreview(ViewModel.SelectedObject);
            }
            else
            {
                ToggleObjectPreview(false);
            }

            SetWatermarkLabel();
        }

        /// <summary>
        /// WKT modes are closed before anything else. The extent is saved only when MapControl
        /// exists, so OnAppearing can restore it with SetEnvelope.
        /// </summary>
        protected override async void OnDisappearing()
        {
            CloseActiveWktMenu();
            base.OnDisappearing();
            if ( ViewModel == null) {
                return;
            }

            if ( MapControl != null)
            {
                ViewModel.MapExtent = MapControl.GetEnvelope();
            }
            await (ViewModel?.ViewDisappearing());
        }

        /// <summary>
        /// Each active mode is closed through its own owner; several can be closed in one call.
        /// </summary>
        private void CloseActiveWktMenu()
        {
            if (ViewModel.IsWktMeasureActive)
            {
                ViewModel.CloseWktMeasure();
            }
            if(ViewModel.IsWktEditionActive)
            {
                ViewModel.CloseWktEditionWizard();
            }
            if(ViewModel.IsWktCreationActive)
            {
                MapCreationWizardViewModel.CloseWizard();
            }
        }

        #endregion

        #region Map Materials Menu

        private void OnMapMaterialsTapped(object sender, EventArgs e)
        {
            ToggleMapMaterialsMenu(true);
        }

        /// <summary>
        /// Returns early only when asked to close a menu that is already closed. Opening while
        /// already open runs again and rebuilds the list. The frame slides from -HeightRequest to 0
        /// while the overlay fades from 0 to 1, reversed on close. For example, with HeightRequest
        /// 300, opening animates TranslationY from -300 to 0 over 400 ms in 16 ms steps.
        /// </summary>
        private void ToggleMapMaterialsMenu(bool open)
        {
            if (!_isMapMaterialOpened && !open) { return; }

            ViewModel.PopupOpened = open;
            OpacityGrid.IsVisible = true;
            var mapMaterialsFrameInitialTY = -MapMaterialsFrame.HeightRequest;

            Animation menuAnimation = new Animation();
            menuAnimation.Add(0, 1, new Animation(
                                              f => MapMaterialsFrame.TranslationY = f,
                                              open ? mapMaterialsFrameInitialTY : 0, open ? 0 : mapMaterialsFrameInitialTY,
                                              open ? Easing.CubicOut : Easing.CubicIn));
            menuAnimation.Add(0, 1, new Animation(f => OpacityGrid.Opacity = f, open ? 0 : 1, open ? 1 : 0, Easing.CubicOut));
            // The overlay is made visible up front so the fade can be seen, and it is hidden in
            // the finish callback only when closing.
            menuAnimation.Commit(MapMaterialsFrame, "ToggleMapMaterials", 16, 400, finished: (x, y) => OpacityGrid.IsVisible = open);

            if (open)
            {
                BuildMapMaterialsMenu();
            }

            _isMapMaterialOpened = open;
        }

        /// <summary>
        /// Builds two groups. The own-maps group has URL and database layers always, and Geopackage
        /// layers only when at least one of their packages has a download. The map group has the
        /// four native base maps, each marked selected when it matches SelectedNativeMapType.
        /// ItemsSource is replaced on every open.
        /// </summary>
        private void BuildMapMaterialsMenu()
        {
            var offlineGroups = new List<MapMaterialMenuGroup>();

            var ownOfflineMaps = new MapMaterialMenuGroup { Name = ResStrings.OwnMaps_Ttl };
            foreach (MapLayerModel layer in ViewModel.MapLayers)
            {
                if (layer.TileType == TileLayerType.UrlExplorable || layer.TileType == TileLayerType.DataBaseLayer)
                {
                    ownOfflineMaps.Add(new MapMaterialMenuItem(layer));
                    continue;
                }
                
                if(layer.TileType == TileLayerType.Geopackage && layer.OfflineMapPackagesModel != null)
                {
                    if( layer.OfflineMapPackagesModel.Any(p=> p.HasAnyDownloaded))
                    {
                        ownOfflineMaps.Add(new MapMaterialMenuItem(layer));
                    }
                }
            }
            offlineGroups.Add(ownOfflineMaps);

            var nativeMaps = new MapMaterialMenuGroup { Name = ResStrings.Map_Ttl };

            nativeMaps.Add(new MapMaterialMenuItem(new MapLayerModel()
            {
                Id = TileLayerType.Native1.ToGuid(),
                LayerName = ResStrings.SwitchPlan_Btn,
                TileType = TileLayerType.Native1,
                IsSelected = ViewModel.SelectedNativeMapType == TileLayerType.Native1
            }));
            nativeMaps.Add(new MapMaterialMenuItem(new MapLayerModel()
            {
                Id = TileLayerType.Native3.ToGuid(),
                LayerName = ResStrings.SwitchHybride_Btn,
                TileType = TileLayerType.Native3,
                IsSelected = ViewModel.SelectedNativeMapType == TileLayerType.Native3
            }));
            nativeMaps.Add(new MapMaterialMenuItem(new MapLayerModel()
            {
                Id = TileLayerType.Native2.ToGuid(),
                LayerName = ResStrings.SwitchSatellite_Btn,
                TileType = TileLayerType.Native2,
                IsSelected = ViewModel.SelectedNativeMapType == TileLayerType.Native2
            }));
            nativeMaps.Add(new MapMaterialMenuItem(new MapLayerModel()
            {
                Id = TileLayerType.Native4.ToGuid(),
                LayerName = ResStrings.SwitchRelief_Btn,
                TileType = TileLayerType.Native4,
                IsSelected = ViewModel.SelectedNativeMapType == TileLayerType.Native4
            }));
            offlineGroups.Add(nativeMaps);

            LstMaps.ItemsSource = offlineGroups;
        }

        /// <summary>
        /// The list is used as a tap target. Resetting SelectedItem to null lets the same row be
        /// tapped again, and that reset raises this handler again with null, which the first check
        /// ignores.
        /// </summary>
        private void MapMaterialSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null) { return; }
            LstMaps.SelectedItem = null;
            MapMaterialMenuItem item = (MapMaterialMenuItem)e.SelectedItem;
            item.IsSelected = !item.IsSelected;

            MapLayerModel layer = item.Source;
            layer.IsSelected = item.IsSelected;

            // The tile layer is added or removed to match the toggled state of the item and its
            // source layer.
            if (layer.IsSelected) { MapControl.AddTileLayer(layer); } else { MapControl.RemoveTileLayer(layer.Id); }

            if (layer.TileType.IsNative())
            {
                // Keeps at most one native base map: the other items in the Map_Ttl group are
                // unselected and their layers removed. Single throws unless exactly one group has
                // that name, and the cast relies on BuildMapMaterialsMenu having set a List as
                // ItemsSource.
                foreach (MapMaterialMenuItem nativeMapItem in ((List<MapMaterialMenuGroup>)LstMaps.ItemsSource).Single(g => g.Name == ResStrings.Map_Ttl).Where(i => i != item))
                {
                    nativeMapItem.IsSelected = false;
                    MapControl.RemoveTileLayer(nativeMapItem.Source.Id);
                    SetWatermarkLabel();
                }

                // Deselecting the current native map leaves no base map, stored as None.
                ViewModel.SelectedNativeMapType = layer.IsSelected ? layer.TileType : TileLayerType.None;
            }

            SetWatermarkLabel();
        }

        #endregion

        #region Watermark management
        /// <summary>
        /// Shows the watermark of the selected layer with the lowest Order among those that have a
        /// non-empty watermark. With none, FirstOrDefault gives null and the label is hidden.
        /// </summary>
        private void SetWatermarkLabel()
        {
            var watermarkText = ViewModel.MapLayers.Where(i => i.IsSelected && !string.IsNullOrEmpty(i.Watermark)).OrderBy(e => e.Order).Select(e => e.Watermark).FirstOrDefault();
            WatermarkLbl.Text = watermarkText;
            WatermarkLbl.IsVisible = watermarkText != null;

            // On iOS, because the safe area is disabled in the constructor, the label is placed by
            // hand. With a top or bottom inset it sits 73 points above the parent's bottom and 10
            // points right of the left inset; otherwise it sits 40 above the bottom at x 10. For a
            // parent 800 high, that gives Y 727 and Y 760.
            if (Device.RuntimePlatform == Device.iOS)
            {
                var iOSSafeArea = On<iOS>().SafeAreaInsets();
                if (iOSSafeArea.Top > 0 || iOSSafeArea.Bottom > 0)
                {
                    WatermarkLbl.SetValue(RelativeLayout.YConstraintProperty,
                                          Constraint.RelativeToParent(parent => parent.Height - 73));
                    WatermarkLbl.SetValue(RelativeLayout.XConstraintProperty,
                                          Constraint.RelativeToParent(parent => iOSSafeArea.Left + 10));
                }
                else
                {
                    WatermarkLbl.SetValue(RelativeLayout.YConstraintProperty,
                                          Constraint.RelativeToParent(parent => parent.Height - 40));
                    WatermarkLbl.SetValue(RelativeLayout.XConstraintProperty,
                                          Constraint.RelativeToParent(parent => 10));
                }
            }
        }
        #endregion

        #region Toolbox
        private void ToolsList_Tapped(object sender, EventArgs e)
        {
            ToolsList.IsVisible = !ToolsList.IsVisible;
        }

        /// <summary>
        /// TranslateTo sets an absolute TranslationY. Opening moves the menu to -height and the GPS
        /// button to -height so the button stays above it; closing moves the menu to +height and
        /// the button back to 0. For example, with height 120, open gives -120 and -120, and close
        /// gives 120 and 0.
        /// </summary>
        private void ToggleToolbox(bool open)
        {
            ViewModel.PopupOpened = open;
            double menuHeight = MeasureMenu.Height;
            MeasureMenu.TranslateTo(0, menuHeight * (open ? -1 : 1), 300, open ? Easing.CubicOut : Easing.CubicIn);
            GpsBtn.TranslateTo(0, menuHeight * (open ? -1 : 0), 300, open ? Easing.CubicOut : Easing.CubicIn);
        }
        #endregion

        #region GPS

        /// <summary>
        /// A button press toggles GPS following; the second argument is true here and false for
        /// gesture- or selection-driven stops.
        /// </summary>
        private void GPS_OnClicked(object sender, EventArgs e)
        {
            ViewModel.UpdateGpsActivation(!ViewModel.IsGpsActivated, true);
        }

        #endregion

        #region Map Creation Wizard
        /// <summary>
        /// Same slide as ToggleToolbox, sized by the wizard's content height rather than its
        /// current Height.
        /// </summary>
        private void ToggleCreationWizard(bool open, int stepIndex = 0)
        {
            ViewModel.PopupOpened = open;
            double menuHeight = CreationWizardFrame.GetContentHeight();
            CreationWizardFrame.TranslateTo(0, menuHeight * (open ? -1 : 1), 300, open ? Easing.CubicOut : Easing.CubicIn);
            GpsBtn.TranslateTo(0, menuHeight * (open ? -1 : 0), 300, open ? Easing.CubicOut : Easing.CubicIn);
        }
        #endregion

        #region Edition Wizard
        /// <summary>
        /// The preview is hidden but keeps SelectedObject, so the edition wizard still works on it;
        /// SelectedObject is cleared only when closing the wizard.
        /// </summary>
        private void ToggleEditionWizard(bool open)
        {
            ToggleObjectPreview(false, true);
            ViewModel.PopupOpened = open;
            if (!open) ViewModel.SelectedObject = null;
        }

        #endregion

        #region Object Preview (on map moved and upadted)
        /// <summary>
        /// Ignores moves before initialization and, while GPS following is off, moves made during a
        /// programmatic move to a region. Otherwise it stores the new extent and reloads the nearby
        /// objects.
        /// </summary>
        private async void OnMapMoved(object sender, MapExtent e)
        {
            if (!ViewModel.IsInitialized) { return; }
            if (MapControl.IsMovingToRegion && !ViewModel.IsGpsActivated) { return; }
            ViewModel.MapExtent = e;
            await ViewModel.LoadNearbyMapObjects();
        }

        /// <summary>
        /// Resets every selection panel: menu, preview, map shape selection and SelectedObject.
        /// </summary>
        private void OnCloseClicked(object sender, EventArgs e)
        {
            ToggleMapMaterialsMenu(false);
            ToggleObjectPreview(false);
            if (MapControl.SelectedMapShape != null) { MapControl.DeselectMapShape(); }
            ViewModel.SelectedObject = null;
        }

        /// <summary>
        /// GPS following is turned off so position updates do not pan away from the object being
        /// shown.
        /// </summary>
        private void OnOpenObjectPreview(SelvedexObjectSummary obj)
        {
            ViewModel.SelectedObject = obj;
            ViewModel.UpdateGpsActivation(false, false);
            ToggleObjectPreview(true);
        }


        /// <summary>
        /// The guard compares against the shared PopupOpened flag, which other panels also set. The
        /// call does nothing whenever that flag already equals open, whichever panel set it. When
        /// closing, SelectedObject is cleared unless keepObjectSelected is true.
        /// </summary>
        public void ToggleObjectPreview(bool open, bool keepObjectSelected = false)
        {
            if (ViewModel.PopupOpened == open) { return; }
            ViewModel.PopupOpened = open;
            double frameHeight = ObjectPreviewFrame.Height;
            ObjectPreviewFrame.TranslateTo(0, frameHeight * (open ? -1 : 1), 300, open ? Easing.CubicOut : Easing.CubicIn);
            if (!open && !keepObjectSelected) ViewModel.SelectedObject = null;
        }

        private void OnSelectedObjectUpdated(Guid? mapObjectId = null)
        {
            //Ferme le menu si l'objet n'existe plus.
            if (mapObjectId == null) { OnCloseClicked(this, null); return; }

            // With an id, the map's selection switches to that object.
            MapControl.ChangeSelectedMapObject(mapObjectId.Value);
        }

        /// <summary>
        /// The open state is read from the frame's position: at +HeightRequest it counts as open,
        /// so this call closes it; at any other position it opens.
        /// </summary>
        private async void OnOpenShapeLabelExecuted(object sender, EventArgs e)
        {
            var open = ShapeLabelFrame.TranslationY != ShapeLabelFrame.HeightRequest;
            await ToogleShapeLabelWizard(open);
        }

        /// <summary>
        /// Opening moves the frame to +HeightRequest and closing moves it to -HeightRequest; the
        /// returned task completes when the slide ends.
        /// </summary>
        private async Task ToogleShapeLabelWizard(bool open)
        {
            ViewModel.PopupOpened = open;
            await ShapeLabelFrame.TranslateTo(0, ShapeLabelFrame.HeightRequest * (open ? 1 : -1), 300, open ? Easing.CubicOut : Easing.CubicIn);
        }

        /// <summary>
        /// Closes the toolbox, the creation wizard and the edition wizard (which clears
        /// SelectedObject), then awaits the shape label slide last.
        /// </summary>
        private async void OnCloseAllWizardsExecuted(object sender, EventArgs e)
        {
            ToggleToolbox(false);
            ToggleCreationWizard(false);
            ToggleEditionWizard(false);
            await ToogleShapeLabelWizard(false);
        }

        #endregion

        #region Map Edition
        private void OnCreationWizardWktEditorChanged(object sender, WktEditorViewModel newEditorVm)
        {
            // Close wizard
            if (newEditorVm == null)
            {
                ViewModel.IsWktCreationActive = false;
                MapControl.WktEditorViewModel = null;
                return;
            }
            // Open wizard
            if (ViewModel.SelectedObject != null)
            {
                // The current selection is dropped before the editor is attached to the map
                // control.
                MapControl.DeselectMapShape();
            }

            ViewModel.IsWktCreationActive = true;
            MapControl.WktEditorViewModel = newEditorVm;
        }

        private async void OnWktEditionVMChanged(object sender, WktEditorViewModel newEditorVm)
        {
            // The selected object's geometry opens in the editor page, whose result comes back to
            // OnEndWktEditionWizard; closing sends null, which leaves nothing to do here.
            if (newEditorVm == null || ViewModel.SelectedObject == null) { return; }

            // The editor opens as a modal page; the WKT text is built from the selected object's
            // shapes.
            await Navigation.PushModalAsync(new MapWktEditorPage(new WktEditionInput
            {
                ObjectId = ViewModel.SelectedObject.Id,
                Wkt = WktConverter.GetWkt(MapShapeHelper.GetShapes(ViewModel.SelectedObject)),
                ChangeTrackerPopupTtl = ResStrings.WktEditorCancel_Discard_Ttl,
                Callback = ViewModel.OnEndWktEditionWizard
            }));
        }
        #endregion

        #region Map Measure

        private void OnWktMeasureVMChanged(object sender, WktMeasureViewModel newMeasureVm)
        {
            //if viewmodel hasn't changed, continue measure
            if (newMeasureVm == _wktMeasureViewModel) { return; }
            
            //if viewmodel has change and old view model is not null, stop old measure
            if (_wktMeasureViewModel != null)
            {
                // Unhooking EndMeasure keeps a replaced measure view model from closing the
                // measure that follows it.
                _wktMeasureViewModel.EndMeasure -= OnEndMeasure;
                _wktMeasureViewModel = null;
            }

            //if new view model is null, close measure view
            if (newMeasureVm == null)
            {   
                ViewModel.IsWktMeasureActive = false;
                MeasureMenu.UnloadViewModel();
                MapControl.WktMeasureViewModel = null;
                return;
            }
            // if new view model isn't null, open measure view
            _wktMeasureViewModel = newMeasureVm;
            if (ViewModel.SelectedObject != null)
            {
                MapControl.DeselectMapShape();
            }

            ViewModel.IsWktMeasureActive = true;
            MeasureMenu.LoadViewModel(_wktMeasureViewModel);
            MapControl.WktMeasureViewModel = _wktMeasureViewModel;           

            // The measure value label binds to the measure view model directly, not to the page's
            // view model.
            MeasureValueLbl.BindingContext = _wktMeasureViewModel;

            // EndMeasure is handled only after Init has run and the view is marked active.
            _wktMeasureViewModel.Init();
            _wktMeasureViewModel.IsViewActive = true;
            _wktMeasureViewModel.EndMeasure += OnEndMeasure;
        }

        /// <summary>
        /// A finished measure is closed through the map view model rather than by resetting the
        /// controls here.
        /// </summary>
        private void OnEndMeasure(object sender, EventArgs e)
        {
            ViewModel.CloseWktMeasure();
        }

        #endregion
    }
}

/*
 * Renders the cross-platform UnitMapControl on Android. When an element is set, the renderer
 * remembers the control. Once Google Maps is ready, it builds a UnitMapWrapper_droid from that
 * control and the native map and sends marker clicks to it. Disposal releases the wrapper before
 * the base renderer.
 */
using System;
using Android.Content;
using Android.Gms.Maps;
using Unit.Client.Common.Map.Control;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;


[assembly: ExportRenderer(typeof(UnitMapControl), typeof(Unit.Client.Droid.Maps.UnitMapControlRenderer_droid))]


namespace Unit.Client.Droid.Maps
{
    public class UnitMapControlRenderer_droid : MapRenderer, IOnMapReadyCallback
    {
        private UnitMapWrapper_droid _mapWrapperDroid = null;
        private UnitMapControl _crossMap = null;


        #region Constructors

        public UnitMapControlRenderer_droid(Context context) : base(context)
        {
        }

        #endregion


        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            var oldElement = e.OldElement;

            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // The cast throws if the new element is not a UnitMapControl; the stored control
                // is read later in OnMapReady.
                _crossMap = (UnitMapControl) e.NewElement;
            }
        }


        #region Dispose

        protected override void Dispose(bool disposing)
        {
            _mapWrapperDroid?.Dispose();
            _mapWrapperDroid = null;

            //----------------------------------

            base.Dispose(disposing);

            GC.Collect();
        }

        #endregion


        protected override void OnMapReady(GoogleMap map)
        {
            base.OnMapReady(map);

            // Uses the control captured in OnElementChanged, so the wrapper gets null if the map
            // becomes ready before an element is set.
            _mapWrapperDroid = new UnitMapWrapper_droid(_crossMap, map);
            map.SetOnMarkerClickListener(_mapWrapperDroid);
        }
    }
}

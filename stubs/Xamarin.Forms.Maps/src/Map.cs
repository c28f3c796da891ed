// Stands in for Xamarin.Forms.Maps (not served on NuGet): Map, the view that a platform renderer
// draws. The shared code moves it with MoveToRegion and reads VisibleRegion; the renderer listens
// to PropertyChanged (LastMoveToRegion, VisibleRegion, IsShowingUser) and reports back through
// SetVisibleRegion and SendMapClicked.
using System;

namespace Xamarin.Forms.Maps
{
    public class Map : View
    {
        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), default(bool));

        public event EventHandler<MapClickedEventArgs> MapClicked;

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }

        /// <summary>
        /// The region last asked for by MoveToRegion, for the renderer to move the camera to.
        /// </summary>
        public MapSpan LastMoveToRegion { get; private set; }

        /// <summary>
        /// The region shown; set at once by MoveToRegion and then by the renderer as the camera
        /// moves.
        /// </summary>
        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            if (mapSpan == null)
            {
                throw new ArgumentNullException(nameof(mapSpan));
            }

            LastMoveToRegion = mapSpan;
            OnPropertyChanged(nameof(LastMoveToRegion));
            SetVisibleRegion(mapSpan);
        }

        public void SetVisibleRegion(MapSpan visibleRegion)
        {
            VisibleRegion = visibleRegion;
            OnPropertyChanged(nameof(VisibleRegion));
        }

        public void SendMapClicked(Position position)
        {
            MapClicked?.Invoke(this, new MapClickedEventArgs(position));
        }
    }
}

// Stands in for Xamarin.Forms.Maps (not served on NuGet): the argument of Map.MapClicked.
using System;

namespace Xamarin.Forms.Maps
{
    public class MapClickedEventArgs : EventArgs
    {
        public MapClickedEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }
}

// Stands in for the settings and event arguments of Syncfusion's SfImageEditor.
using System;
using System.IO;

namespace Syncfusion.SfImageEditor.XForms
{
    public enum PanningMode
    {
        TwoFinger,
        SingleFinger
    }

    public class ToolbarSettings
    {
        private bool _isVisible = true;

        internal event Action Changed;

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                Changed?.Invoke();
            }
        }
    }

    /// <summary>Stream holds the image to save; setting Cancel keeps the editor from writing it.</summary>
    public class ImageSavingEventArgs : EventArgs
    {
        public ImageSavingEventArgs(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; }

        public bool Cancel { get; set; }
    }

    public class ImageSavedEventArgs : EventArgs
    {
        public ImageSavedEventArgs(string location)
        {
            Location = location;
        }

        public string Location { get; }
    }
}

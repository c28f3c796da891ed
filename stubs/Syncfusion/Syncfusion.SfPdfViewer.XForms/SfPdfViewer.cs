// Stands in for Syncfusion's SfPdfViewer: a Xamarin.Forms view that loads a PDF from a stream,
// reports its page count (read from the document's page objects) and the current page, moves
// between pages (GoToPage, or the toolbar's previous/next items) and raises Tapped when touched.
// It renders no page: the view shows the page position.
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;

namespace Syncfusion.SfPdfViewer.XForms
{
    public enum PageViewMode
    {
        Continuous,
        PageByPage
    }

    public class TouchInteractionEventArgs : EventArgs
    {
    }

    /// <summary>The viewer's toolbar: items are shown or hidden by name ("previous", "next", or any other item name).</summary>
    public class PdfViewerToolbar
    {
        private readonly Dictionary<string, bool> _visibility = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        internal event Action Changed;

        public void SetToolbarItemVisibility(string toolbarItem, bool visible)
        {
            _visibility[toolbarItem] = visible;
            Changed?.Invoke();
        }

        internal bool IsItemVisible(string toolbarItem) => !_visibility.TryGetValue(toolbarItem, out bool visible) || visible;
    }

    public class SfPdfViewer : ContentView
    {
        public static readonly BindableProperty IsToolbarVisibleProperty = BindableProperty.Create(nameof(IsToolbarVisible), typeof(bool), typeof(SfPdfViewer), true,
            propertyChanged: (bindable, oldValue, newValue) => ((SfPdfViewer)bindable).Refresh());
        public static readonly BindableProperty BookmarkPaneVisibleProperty = BindableProperty.Create(nameof(BookmarkPaneVisible), typeof(bool), typeof(SfPdfViewer), false);
        public static readonly BindableProperty PageViewModeProperty = BindableProperty.Create(nameof(PageViewMode), typeof(PageViewMode), typeof(SfPdfViewer), PageViewMode.Continuous);
        public static readonly BindableProperty InputFileStreamProperty = BindableProperty.Create(nameof(InputFileStream), typeof(Stream), typeof(SfPdfViewer), null,
            propertyChanged: (bindable, oldValue, newValue) => ((SfPdfViewer)bindable).LoadDocument((Stream)newValue));

        private readonly Button _previous = new Button { Text = "\u25C0" };
        private readonly Button _next = new Button { Text = "\u25B6" };
        private readonly StackLayout _toolbar;
        private readonly Label _page = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };

        public event EventHandler<TouchInteractionEventArgs> Tapped;

        public SfPdfViewer()
        {
            _previous.Clicked += (sender, e) => GoToPage(PageNumber - 1);
            _next.Clicked += (sender, e) => GoToPage(PageNumber + 1);
            _toolbar = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, Children = { _previous, _next } };
            Toolbar.Changed += Refresh;
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => Tapped?.Invoke(this, new TouchInteractionEventArgs());
            _page.GestureRecognizers.Add(tap);
            Content = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Star } },
                Children = { _toolbar, _page }
            };
            Grid.SetRow(_page, 1);
            Refresh();
        }

        public bool IsToolbarVisible { get => (bool)GetValue(IsToolbarVisibleProperty); set => SetValue(IsToolbarVisibleProperty, value); }
        /// <summary>Kept as set, like PageViewMode: the stand-in shows no pages or bookmarks.</summary>
        public bool BookmarkPaneVisible { get => (bool)GetValue(BookmarkPaneVisibleProperty); set => SetValue(BookmarkPaneVisibleProperty, value); }
        public PageViewMode PageViewMode { get => (PageViewMode)GetValue(PageViewModeProperty); set => SetValue(PageViewModeProperty, value); }
        /// <summary>Setting a stream loads it as the document.</summary>
        public Stream InputFileStream { get => (Stream)GetValue(InputFileStreamProperty); set => SetValue(InputFileStreamProperty, value); }

        public PdfViewerToolbar Toolbar { get; } = new PdfViewerToolbar();

        public int PageCount { get; private set; }

        /// <summary>The page shown, from 1; 0 while no document is loaded.</summary>
        public int PageNumber { get; private set; }

        /// <summary>Reads the whole document from its start; the stream stays open and owned by the caller. Null unloads.</summary>
        public void LoadDocument(Stream stream)
        {
            if (stream == null)
            {
                Unload();
                return;
            }
            if (stream.CanSeek)
                stream.Position = 0;
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                PageCount = PdfDocumentReader.CountPages(copy.ToArray());
            }
            PageNumber = PageCount > 0 ? 1 : 0;
            Refresh();
        }

        /// <summary>Pages outside the document are ignored.</summary>
        public void GoToPage(int pageNumber)
        {
            if (pageNumber < 1 || pageNumber > PageCount)
                return;
            PageNumber = pageNumber;
            Refresh();
        }

        public void Unload()
        {
            PageCount = 0;
            PageNumber = 0;
            Refresh();
        }

        private void Refresh()
        {
            _toolbar.IsVisible = IsToolbarVisible;
            _previous.IsVisible = Toolbar.IsItemVisible("previous");
            _next.IsVisible = Toolbar.IsItemVisible("next");
            _previous.IsEnabled = PageNumber > 1;
            _next.IsEnabled = PageNumber < PageCount;
            _page.Text = PageCount > 0 ? $"{PageNumber} / {PageCount}" : "";
        }
    }
}

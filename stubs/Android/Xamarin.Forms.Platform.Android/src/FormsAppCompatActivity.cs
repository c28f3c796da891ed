// Stands in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: LoadApplication shows the
// application's main page, and the activity's start, restart and stop reach the application as
// start, resume and sleep. What a page shows is printed: alerts and action sheets wait for a user.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;
using Application = Xamarin.Forms.Application;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        private Application _application;
        private PagePresenter _presenter;
        private bool _started;

        protected void LoadApplication(Application application)
        {
            if (!Forms.IsInitialized)
            {
                throw new InvalidOperationException("Call Forms.Init (Activity, Bundle) before LoadApplication.");
            }

            _application = application ?? throw new ArgumentNullException(nameof(application));
            Xamarin.Forms.Application.Current = application;
            _presenter = new PagePresenter(this, application);
        }

        protected override void OnStart()
        {
            base.OnStart();

            if (_started)
            {
                _application?.SendResume();
                return;
            }

            _started = true;
            _application?.SendStart();
        }

        protected override void OnStop()
        {
            base.OnStop();
            _application?.SendSleep();
        }
    }

    /// <summary>
    /// Shows pages as the Android platform does: the main page, a Shell's or container's current page,
    /// modal pages; a page being shown is laid out at the display's size and gets its appearing and
    /// renderers for its elements, and elements added to a shown page get theirs. A page that
    /// leaves the screen gets its disappearing.
    /// </summary>
    internal sealed class PagePresenter
    {
        private readonly Activity _activity;
        private readonly HashSet<Page> _shown = new HashSet<Page>();
        private readonly Dictionary<Page, Page> _currentOf = new Dictionary<Page, Page>();
        private readonly HashSet<Page> _watched = new HashSet<Page>();

        public PagePresenter(Activity activity, Application application)
        {
            _activity = activity;

            application.DescendantAdded += (s, e) => OnElementAdded(e.Element);
            application.DescendantRemoved += (s, e) => DisposeRenderers(e.Element);
            application.ModalPushed += (s, e) => Show(e.Modal);
            application.ModalPopped += (s, e) =>
            {
                Hide(e.Modal);
                DisposeRenderers(e.Modal);
            };
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    foreach (var page in _shown.ToList())
                    {
                        Hide(page);
                    }

                    Show(application.MainPage);
                }
            };

            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
                Console.WriteLine($"[alert] {args.Title}: {args.Message} [{args.Accept}] [{args.Cancel}]"));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) =>
                Console.WriteLine($"[action sheet] {args.Title}: {string.Join(" | ", args.Buttons ?? Enumerable.Empty<string>())} [{args.Cancel}]"));

            Show(application.MainPage);
        }

        private void Show(Page page)
        {
            if (page == null || !_shown.Add(page))
            {
                return;
            }

            Console.WriteLine($"[page] {page.GetType().Name}");
            // A page on the platform shows its alerts and action sheets (until then they wait).
            page.IsPlatformEnabled = true;
            foreach (var element in new Element[] { page }.Concat(page.Descendants()).OfType<VisualElement>())
            {
                if (NearestPage(element) == page)
                {
                    CreateRenderer(element);
                }
            }

            if (page is Shell shell)
            {
                // Shell raises Navigated only once the new content has appeared, so its state is followed.
                if (_watched.Add(shell))
                {
                    shell.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == nameof(Shell.CurrentState) && _shown.Contains(shell))
                        {
                            ShowCurrent(shell, ShellCurrentPage(shell));
                        }
                    };
                }

                ShowCurrent(shell, ShellCurrentPage(shell));
            }
            else if (page is IPageContainer<Page> container)
            {
                if (_watched.Add(page))
                {
                    page.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == nameof(IPageContainer<Page>.CurrentPage) && _shown.Contains(page))
                        {
                            ShowCurrent(page, container.CurrentPage);
                        }
                    };
                }

                ShowCurrent(page, container.CurrentPage);
            }

            // Android lays out what it shows at the screen's size, in device-independent units.
            var display = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
            page.Layout(new Rectangle(0, 0, display.Width / display.Density, display.Height / display.Density));
            page.SendAppearing();
        }

        private void Hide(Page page)
        {
            if (page == null || !_shown.Remove(page))
            {
                return;
            }

            if (_currentOf.TryGetValue(page, out var current))
            {
                _currentOf.Remove(page);
                Hide(current);
            }

            page.SendDisappearing();
        }

        private void ShowCurrent(Page container, Page current)
        {
            _currentOf.TryGetValue(container, out var previous);
            if (previous == current)
            {
                return;
            }

            Hide(previous);
            if (current != null)
            {
                _currentOf[container] = current;
            }
            else
            {
                _currentOf.Remove(container);
            }

            Show(current);
        }

        /// <summary>The Shell's renderer creates the page of the content being shown.</summary>
        private static Page ShellCurrentPage(Shell shell)
        {
            var content = shell.CurrentItem?.CurrentItem?.CurrentItem;
            if (content != null)
            {
                ((IShellContentController)content).GetOrCreateContent();
            }

            return shell.CurrentPage;
        }

        private void OnElementAdded(Element element)
        {
            if (element is VisualElement visualElement && _shown.Contains(NearestPage(visualElement)))
            {
                CreateRenderer(visualElement);
            }
        }

        private void CreateRenderer(VisualElement element)
        {
            // Every element shown has a native view on a device, so it takes part in the layout.
            element.IsPlatformEnabled = true;
            if (Platform.GetRenderer(element) == null)
            {
                Platform.CreateRendererWithContext(element, _activity);
            }
        }

        private static void DisposeRenderers(Element element)
        {
            foreach (var visualElement in new[] { element }.Concat(element.Descendants()).OfType<VisualElement>())
            {
                Platform.GetRenderer(visualElement)?.Dispose();
            }
        }

        private static Page NearestPage(Element element)
        {
            while (element != null && !(element is Page))
            {
                element = element.Parent;
            }

            return (Page)element;
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Selvedex.Tests.Support;
using Xamarin.Forms;
using Xunit;

namespace Selvedex.Tests.Jobs.Help
{
    /// <summary>What the settings and help tests do on the screen as a user would.</summary>
    internal static class Screen
    {
        /// <summary>Taps the flyout entry with this title (not a header), as the flyout does, and waits for the page.</summary>
        public static async Task<Page> TapFlyout(AppFixture app, string title, string pageName)
        {
            await app.OnMain(async () =>
            {
                var shell = (IShellController)Shell.Current;
                var entry = shell.GenerateFlyoutGrouping().SelectMany(g => g)
                    .First(e => (e as BaseShellItem)?.Title == title && Routing.GetRoute(e) != "Header" || (e as MenuItem)?.Text == title);
                await shell.OnFlyoutItemSelectedAsync(entry);
            });
            Assert.True(await app.WaitUntil(() => app.CurrentPage?.GetType().Name == pageName), $"{pageName} is not shown but {app.CurrentPage?.GetType().Name}:\n" + string.Join("\n", app.Output.TakeLast(30)));
            return app.CurrentPage;
        }

        /// <summary>Waits for the alert shown after the given count that holds the text, and answers it.</summary>
        public static async Task Answer(AppFixture app, int shownBefore, string text, bool answer)
        {
            var alert = await app.WaitForAlert(shownBefore, text);
            Assert.True(alert != null, $"No alert '{text}' after {string.Join(" | ", app.Alerts.Select(a => a.Title + ": " + a.Message))}\n"
                + string.Join("\n", app.Output.TakeLast(30)));
            alert.SetResult(answer);
        }

        public static IEnumerable<T> All<T>(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(All<Element>)).OfType<T>();

        /// <summary>A control the page names (x:Name).</summary>
        public static T Named<T>(Page page, string name) =>
            (T)page.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);

        /// <summary>Turns a switch as a tap does (through the renderer, so its bindings stay).</summary>
        public static void Toggle(Switch control, bool on) => ((IElementController)control).SetValueFromRenderer(Switch.IsToggledProperty, on);

        public static Button Button(Page page, string text) => All<Button>(page).Single(b => b.Text == text);
    }
}

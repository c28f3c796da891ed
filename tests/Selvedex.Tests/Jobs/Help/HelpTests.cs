/*
 * Opens the contact, user guide and legal information pages from the shell flyout with the Screen
 * helpers and checks what each page does. The contact page writes a support message into the
 * server's data folder and launches a phone call. The user guide page shows an embedded PDF chosen
 * by device language, or a form's manual found in the app's media folder. The legal page shows a
 * PDF. Alerts are matched by counting the fixture's alerts before each action, and each test ends
 * on the map page.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.Views.About;
using Selvedex.Tests.Support;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Selvedex.Tests.Jobs.Help
{
    /// <summary>Contact (H1), user guide and form manuals (H2) and legal information (H3), from the flyout.</summary>
    [Collection(AppCollection.Name)]
    public class HelpTests
    {
        private readonly AppFixture _app;

        public HelpTests(AppFixture app) => _app = app;

        /// <summary>
        /// Reads every file under store/support in the server's data folder. A missing folder
        /// yields an empty array, so counting works before the first message is sent.
        /// </summary>
        private string[] SupportMessages()
        {
            var folder = Path.Combine(_app.ServerDataDir, "store", "support");
            return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(File.ReadAllText).ToArray() : new string[0];
        }

        [Fact]
        public async Task Contact_page_sends_a_message_to_support_ignores_an_empty_one_and_calls_by_phone()
        {
            var page = await Screen.TapFlyout(_app, ResStrings.ContactPage_Ttl, nameof(ContactPage));
            var editor = Screen.All<Editor>(page).Single();
            var sent = SupportMessages().Length;

            // An empty message is not sent.
            var alerts = _app.Alerts.Count;
            await _app.OnMain(() => { editor.Text = ""; Screen.Button(page, ResStrings.SendMessage_Btn).SendClicked(); return Task.CompletedTask; });
            // A fixed pause, since an ignored empty message raises no event to wait for;
            // afterwards neither a new file nor a new alert may have appeared.
            await Task.Delay(1000);
            Assert.Equal(sent, SupportMessages().Length);
            Assert.Equal(alerts, _app.Alerts.Count);

            await _app.OnMain(() => { editor.Text = "The pump station form has no photo field."; Screen.Button(page, ResStrings.SendMessage_Btn).SendClicked(); return Task.CompletedTask; });
            // The success alert is answered before the message text is searched for among the
            // stored files.
            await Screen.Answer(_app, alerts, ResStrings.MessageSent_Msg, true);
            Assert.Contains(SupportMessages(), m => m.Contains("The pump station form has no photo field."));

            await _app.OnMain(() => { Screen.Button(page, ResStrings.CallLanneNo_Btn).SendClicked(); return Task.CompletedTask; });
            // The call is seen as an "[open] tel:" line in the app output.
            Assert.Contains(_app.Output, l => l == "[open] tel:0041615550100");
            await _app.GoTo("///MapPage", "MapPage");
        }

        [Fact]
        public async Task User_guide_opens_the_embedded_guide_then_a_forms_manual_from_its_media_folder_or_says_it_is_missing()
        {
            var viewModel = CrossViewModelLocator.Instance.UserGuideViewModel;
            var page = await Screen.TapFlyout(_app, ResStrings.UserGuidePage_Ttl, nameof(UserGuidePage));
            var viewer = Screen.All<SfPdfViewer>(page).Single();
            // A page count above zero is the sign that the PDF has loaded.
            Assert.True(await _app.WaitUntil(() => viewer.PageCount > 0), "the guide is not shown");
            // The embedded guide's name is built from the language code "en" and the "droid"
            // platform suffix.
            Assert.Equal("UserGuide_en_droid.pdf", viewModel.UserGuideUri);

            // A form's manual: the user's language, else English, else the plain one.
            var formId = Guid.NewGuid();
            // The manual is looked up in a folder named by the form id under
            // AppDataDirectory/Media; a fresh id keeps this folder apart from earlier runs.
            var folder = Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, "Media", formId.ToString())).FullName;
            File.WriteAllText(Path.Combine(folder, "userManual_EN.pdf"), "%PDF-1.4\n1 0 obj <</Type /Page>> endobj\n2 0 obj <</Type /Page>> endobj\n3 0 obj <</Type /Page>> endobj\n%%EOF\n", Encoding.Latin1);
            await _app.GoTo($"//{NavigationPages.UserGuidePage}?FormIds={formId}&PageTitle=Pump stations", nameof(UserGuidePage));
            Assert.True(await _app.WaitUntil(() => viewer.PageCount == 3), "the form's manual is not shown");
            Assert.Equal("Pump stations", viewModel.Title);

            var alerts = _app.Alerts.Count;
            // An unknown form id has no manual folder, so the alert is shown, and the viewer keeps
            // the previous three-page document.
            await _app.GoTo($"//{NavigationPages.UserGuidePage}?FormIds={Guid.NewGuid()}&PageTitle=Hydrants", nameof(UserGuidePage));
            await Screen.Answer(_app, alerts, "User manual not found", true);
            Assert.Equal(3, viewer.PageCount);

            // The embedded guide follows the device's language.
            var cultureName = UserManager.Instance.MyDevice.CultureName;
            try
            {
                UserManager.Instance.MyDevice.CultureName = "de-CH";
                await Screen.TapFlyout(_app, ResStrings.UserGuidePage_Ttl, nameof(UserGuidePage));
                Assert.True(await _app.WaitUntil(() => viewModel.UserGuideUri == "UserGuide_de_droid.pdf" && viewer.PageCount > 0 && viewer.PageCount != 3), "the German guide is not shown");
            }
            finally
            {
                UserManager.Instance.MyDevice.CultureName = cultureName;
                await _app.GoTo("///MapPage", "MapPage");
            }
        }

        [Fact]
        public async Task Legal_information_page_opens_its_pdf()
        {
            var page = await Screen.TapFlyout(_app, ResStrings.LegalInformations, nameof(LegalInfoPage));
            var viewer = Screen.All<SfPdfViewer>(page).Single();
            // A longer timeout of 10 is used for loading this PDF.
            Assert.True(await _app.WaitUntil(() => viewer.PageCount > 0, 10), "the legal information is not shown");
            await _app.GoTo("///MapPage", "MapPage");
        }
    }
}

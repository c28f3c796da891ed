using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LanraVel.Client.Common;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Views.UserProfile;
using LanraVel.Common.Model.Enums;
using Selvedex.Tests.Support;
using Xamarin.Forms;
using Xunit;

namespace Selvedex.Tests.Jobs.Account
{
    /// <summary>
    /// Registration, the app's licence, on RegisterPage: the server stand-in answers
    /// every request as a pending activation request, so the device never gets past it; the jobs
    /// of a registered device start from an approved device that the test stores itself.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class RegistrationTests
    {
        /// <summary>
        /// Shared by every test in AppCollection, so whatever one test leaves on the device is what
        /// the next one starts from.
        /// </summary>
        private readonly AppFixture _app;

        public RegistrationTests(AppFixture app) => _app = app;

        [Fact]
        public async Task Register_checks_mail_and_company_before_sending_and_is_disabled_offline()
        {
            var page = await OpenRegisterPage();
            var register = ButtonOf(page, ResStrings.SendRegisterRequest_Btn);
            // Each case breaks one rule and expects its own alert. A mail of only spaces counts as
            // missing, "survey.lead@example" as badly formed, and a valid mail with an empty
            // company fails on the company.
            var cases = new[]
            {
                ("  ", "Wetland survey team", ResStrings.EmailRequired_Msg),
                ("survey.lead@example", "Wetland survey team", ResStrings.EmailWrongFormat_Msg),
                ("survey.lead@example.org", "", ResStrings.NameCompanyRequired_Msg),
            };
            foreach (var (mail, company, message) in cases)
            {
                // The alert count before the click goes to WaitForAlert with the expected text,
                // marking where the search starts.
                var shown = _app.Alerts.Count;
                await _app.OnMain(() =>
                {
                    page.ViewModel.UserMail = mail;
                    page.ViewModel.CompanyName = company;
                    ((IButtonController)register).SendClicked();
                    return true;
                });
                var alert = await _app.WaitForAlert(shown, message);
                // The expected text serves as the assertion message, naming the failing case when
                // no alert came.
                Assert.True(alert != null, message);
                // The alert is answered so that the page is free for the next case.
                alert.SetResult(true);
            }
            // This flag is left on by the last case, the one with an empty company.
            Assert.True(page.ViewModel.IsCompanyNameRequiredErrorVisible);
            Assert.DoesNotContain(Registrations(), r => r.Contains("survey.lead@example"));

            // Without network the request can't be sent, nor an activation code.
            try
            {
                // CheckConnectivity follows the change so that the app reads the network state
                // again before the controls are checked.
                Environment.SetEnvironmentVariable("SELVEDEX_NETWORK", "None");
                await _app.OnMain(() => ApplicationManager.Instance.CheckConnectivity());
                // A code is filled in, so ActivateCodeCommand's CanExecute is checked with a code
                // present.
                await _app.OnMain(() => page.ViewModel.ActivationCode = "4711");
                Assert.False(await _app.OnMain(() => register.IsEnabled));
                Assert.False(page.ViewModel.ActivateCodeCommand.CanExecute(null));
            }
            finally
            {
                // Restored in finally so that a failed assertion above does not leave the shared
                // app offline for later tests.
                Environment.SetEnvironmentVariable("SELVEDEX_NETWORK", null);
                await _app.OnMain(() => ApplicationManager.Instance.CheckConnectivity());
            }
            // With the network back, the register button is enabled again.
            Assert.True(await _app.OnMain(() => register.IsEnabled));
        }

        [Fact]
        public async Task A_registration_and_its_activation_code_reach_the_server_and_stay_a_pending_request()
        {
            var page = await OpenRegisterPage();
            var shown = _app.Alerts.Count;
            await _app.OnMain(() =>
            {
                page.ViewModel.UserMail = " field.lead@example.org ";
                page.ViewModel.CompanyName = "Wetland survey team";
                page.ViewModel.PhoneNumber = "+41 31 000 00 00";
                page.ViewModel.UserMessage = "Tablet 3 of the wetland team";
                ((IButtonController)ButtonOf(page, ResStrings.SendRegisterRequest_Btn)).SendClicked();
                return true;
            });

            var alert = await _app.WaitForAlert(shown, ResStrings.LicenceRequestSentTitle);
            Assert.NotNull(alert);
            Assert.Equal(ResStrings.LicenceRequestSentMsg, alert.Message);
            alert.SetResult(true);
            // Single: exactly one request file holds this mail, and that file also carries the
            // user's message.
            var sent = Registrations().Single(r => r.Contains("field.lead@example.org"));
            Assert.Contains("Tablet 3 of the wetland team", sent);
            // After sending, the device stays NotDefined and the page does not show it as
            // registered, while the entered mail is taken into MyUser.
            Assert.Equal(AuthorizationStatus.NotDefined, UserManager.Instance.MyDevice.Status);
            Assert.Equal("field.lead@example.org", UserManager.Instance.MyUser.Mail);
            Assert.False(page.ViewModel.IsRegistered);

            // The activation code goes with a second request; the answer is still pending.
            shown = _app.Alerts.Count;
            await _app.OnMain(() =>
            {
                // The code goes out through ActivateCodeCommand, and the server's answer again
                // brings the request-sent alert.
                page.ViewModel.ActivationCode = "4711";
                page.ViewModel.ActivateCodeCommand.Execute(null);
                return true;
            });
            alert = await _app.WaitForAlert(shown, ResStrings.LicenceRequestSentTitle);
            Assert.NotNull(alert);
            alert.SetResult(true);
            // The activation code reaches the server as a request file of its own.
            Assert.Contains(Registrations(), r => r.Contains("4711"));
            Assert.False(page.ViewModel.IsActivationCodeInvalidVisible);

            // Nothing lets the device past the licence: a sync leaves it on the register page.
            await _app.GoTo("///MapPage", "MapPage");
            // A sync started from the map page brings the unlicensed device back to the register
            // page.
            await _app.OnMain(() => ApplicationManager.Instance.StartSync());
            Assert.True(await _app.WaitUntil(() => _app.CurrentPage is RegisterPage));
            Assert.False(UserManager.Instance.IsAuthenticated);
        }

        [Fact]
        public async Task An_approved_device_updating_its_details_takes_the_servers_answer_a_pending_request()
        {
            await _app.StoreApprovedDevice();
            var page = await OpenRegisterPage();
            Assert.True(page.ViewModel.IsRegistered);
            Assert.Equal("field.user@example.org", page.ViewModel.UserMail);
            // Unlinking is for an admin, or a user the server lets unlink.
            Assert.False(page.ViewModel.IsUnlinkDeviceVisible);

            var shown = _app.Alerts.Count;
            await _app.OnMain(() =>
            {
                // On a registered device the send button reads UpdateInformations_Btn.
                page.ViewModel.PhoneNumber = "079 000 00 01";
                ((IButtonController)ButtonOf(page, ResStrings.UpdateInformations_Btn)).SendClicked();
                return true;
            });

            var alert = await _app.WaitForAlert(shown, ResStrings.LicenceRequestSentTitle);
            Assert.NotNull(alert);
            alert.SetResult(true);
            // The update request carries the new phone number together with the stored mail.
            Assert.Contains(Registrations(), r => r.Contains("079 000 00 01") && r.Contains("field.user@example.org"));
            // The server's pending answer takes the approval away: the user is no longer
            // authenticated and the page no longer shows the device as registered.
            Assert.False(UserManager.Instance.IsAuthenticated);
            Assert.False(page.ViewModel.IsRegistered);
        }

        [Fact]
        public async Task Unlinking_asks_first_then_reaches_the_server_and_wipes_the_device()
        {
            // The server knows the device by a request it answered as pending; the approval is
            // this test's own setup.
            var page = await OpenRegisterPage();
            var shown = _app.Alerts.Count;
            await _app.OnMain(() =>
            {
                page.ViewModel.UserMail = "team.admin@example.org";
                page.ViewModel.CompanyName = "Wetland survey team";
                ((IButtonController)ButtonOf(page, ResStrings.SendRegisterRequest_Btn)).SendClicked();
                return true;
            });
            (await _app.WaitForAlert(shown, ResStrings.LicenceRequestSentTitle))?.SetResult(true);
            // As admin the stored user may unlink, so the detach button shows; the page is opened
            // again so it reads this device.
            var approved = await _app.StoreApprovedDevice(isAdmin: true);
            page = await OpenRegisterPage();
            Assert.True(page.ViewModel.IsUnlinkDeviceVisible);
            var detach = ButtonOf(page, ResStrings.Detach_Btn);

            // Cancelled: nothing changes.
            shown = _app.Alerts.Count;
            await _app.OnMain(() => { ((IButtonController)detach).SendClicked(); return true; });
            var confirm = await _app.WaitForAlert(shown, ResStrings.DetachDevice_Msg);
            Assert.NotNull(confirm);
            // Answering false cancels the confirmation.
            confirm.SetResult(false);
            // Nothing changes on cancel, so there is nothing to wait for; a fixed pause gives any
            // unlink time to happen before the id is compared.
            await Task.Delay(500);
            Assert.Equal(approved.Id, UserManager.Instance.MyDevice.Id);

            // Confirmed: the server unlinks the device, the app wipes its data and starts over,
            // and the server's answer to the new start is an unlinked device.
            shown = _app.Alerts.Count;
            await _app.OnMain(() => { ((IButtonController)detach).SendClicked(); return true; });
            (await _app.WaitForAlert(shown, ResStrings.DetachDevice_Msg)).SetResult(true);
            // Unlinking wipes the data and starts the app over, so this wait is given a limit of
            // 30.
            Assert.True(await _app.WaitUntil(() => UserManager.Instance.MyDevice?.Status == AuthorizationStatus.NotLinked, 30));
            // The fresh start brings a new device id, a user who is not admin and no mail.
            Assert.NotEqual(approved.Id, UserManager.Instance.MyDevice.Id);
            Assert.False(UserManager.Instance.MyUser.IsAdmin);
            Assert.Null(UserManager.Instance.MyUser.Mail);
            Assert.True(await _app.WaitUntil(() => _app.CurrentPage is RegisterPage));
        }

        private async Task<RegisterPage> OpenRegisterPage()
        {
            // Through the map, so the register page appears anew and reads the device again.
            await _app.GoTo("///MapPage", "MapPage");
            await _app.GoTo($"//{NavigationPages.RegisterPage}", nameof(RegisterPage));
            return (RegisterPage)_app.CurrentPage;
        }

        /// <summary>
        /// Single throws when no button, or more than one, has this text, so a changed label fails
        /// here.
        /// </summary>
        private static Button ButtonOf(Page page, string text) =>
            page.Descendants().OfType<Button>().Single(b => b.Text == text);

        /// <summary>The registration requests the server stand-in has kept.</summary>
        private string[] Registrations()
        {
            // The folder may not exist before any request is sent; the empty array then lets
            // DoesNotContain pass.
            var folder = Path.Combine(_app.ServerDataDir, "store", "registrations");
            return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(File.ReadAllText).ToArray() : new string[0];
        }
    }
}

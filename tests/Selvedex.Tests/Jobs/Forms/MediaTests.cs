/*
 * Xunit UI tests open the Bridge record's form on the shared app fixture and work its media
 * controls: a signature pad, a voice recorder, and PDF panels and viewers. Each test opens the
 * form through MediaTab and acts on controls on the main thread through _app.OnMain. It then polls
 * with WaitUntil for the effect and checks the saved file's bytes through the view model's media
 * path. Each test then waits until the stored record carries the same value. Modal<T> finds pages
 * opened modally, and each test ends by going back to the map page.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Text;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Services.Interfaces;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.Views.Form.FormFields.List;
using LanraVel.Client.Common.Views.Form.FormFields.Media.Pdf;
using LanraVel.Common.Model.FormDefinition.List;
using Syncfusion.SfPdfViewer.XForms;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.Views.Form;
using LanraVel.Client.Common.Views.Form.Factory;
using LanraVel.Client.Common.Views.Form.FormFields;
using Selvedex.Tests.Support;
using SignaturePad.Forms;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;
using static Selvedex.Tests.Jobs.Forms.FormsData;

namespace Selvedex.Tests.Jobs.Forms
{
    /// <summary>
    /// A signature drawn on the pad and a voice note recorded, each kept as a file
    /// of the record's field; the record's PDFs and one a formula chooses.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class MediaTests
    {
        /// <summary>
        /// Shared fixture of the collection; every UI step goes through its OnMain and every wait
        /// through its WaitUntil polling.
        /// </summary>
        private readonly AppFixture _app;

        public MediaTests(AppFixture app) => _app = app;

        /// <summary>
        /// Loads the form data and opens Bridge, which must come up as a FormPage. It then switches
        /// the tab host to index 2, the third tab, where the media controls below are looked up.
        /// </summary>
        private async Task<FormPage> MediaTab()
        {
            await Load(_app);
            var page = Assert.IsType<FormPage>(await Open(_app, Bridge));
            await _app.OnMain(() => page.FindByName<Sharpnado.Tabs.TabHostView>("_tabHostView").SelectedIndex = 2);
            return page;
        }

        /// <summary>
        /// Polls until a NavigationPage on the modal stack has a current page of type T and returns
        /// the last one, so the newest modal wins when several are open. The assignment inside the
        /// predicate keeps the match for the return, and the assertion fails with "no T" if none
        /// appears.
        /// </summary>
        private async Task<T> Modal<T>() where T : Page
        {
            T found = null;
            Assert.True(await _app.WaitUntil(() => (found = Shell.Current.Navigation.ModalStack.OfType<NavigationPage>().Select(n => n.CurrentPage).OfType<T>().LastOrDefault()) != null),
                $"no {typeof(T).Name}");
            return found;
        }

        [Fact]
        public async Task A_signature_drawn_on_the_pad_is_saved_as_a_png_of_its_strokes()
        {
            var page = await MediaTab();
            var control = Control<UnitSignatureFormControl>(page, 32);
            await _app.OnMain(() =>
            {
                // The label's first gesture recognizer is cast to TapGestureRecognizer; if another
                // kind came first the cast would throw.
                var add = control.FindByName<Label>("LblForNewSig");
                ((TapGestureRecognizer)add.GestureRecognizers[0]).SendTapped(add);
                return true;
            });
            // Tapping the label opens the recorder modally, so the test waits for it instead of
            // reading the stack at once.
            var recorder = await Modal<SignatureRecorderPage>();
            await _app.OnMain(() =>
            {
                var pad = recorder.FindByName<SignaturePadView>("SignaturePadViewControl");
                // One stroke through three points is set directly on the pad in place of finger
                // input, then the pad's save button is clicked.
                pad.Strokes = new[] { new[] { new Point(10, 10), new Point(90, 60), new Point(150, 20) } };
                ((IButtonController)recorder.FindByName<Button>("SigSaveBtn")).SendClicked();
                return true;
            });
            // An empty modal stack shows that the recorder has closed after saving.
            Assert.True(await _app.WaitUntil(() => !Shell.Current.Navigation.ModalStack.Any()));

            // Field 32 must hold exactly one value. A PNG file starts with byte 0x89 followed by
            // the letters PNG, so the first four bytes identify the format before decoding.
            var value = Assert.Single(Value(page.ViewModel.Source, 32).Values);
            var file = page.ViewModel.GetMediaItemFilePath(value);
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(file).Take(4));
            using (var bitmap = SKBitmap.Decode(file))
            {
                Assert.NotNull(bitmap);
                // At least one pixel must be drawn and dark: alpha above 0 and red, green and blue
                // each below 80. A blank or fully transparent image fails.
                Assert.Contains(bitmap.Pixels, p => p.Alpha > 0 && p.Red < 80 && p.Green < 80 && p.Blue < 80);
            }

            // Popping the form page is followed by the record being stored; the stored Bridge must
            // then hold a value with the same file name string.
            await _app.OnMain(() => Shell.Current.Navigation.PopAsync());
            Assert.True(await _app.WaitUntil(async () => Value(await Stored(Bridge), 32).Values.Any(v => v.ValueStr == value.ValueStr)));
            // Going back to the map page leaves the shell where the next test in the collection
            // starts.
            await _app.GoTo("///MapPage", "MapPage");
        }

        [Fact]
        public async Task A_voice_note_is_recorded_as_a_wav_file_played_back_and_deleted_once_confirmed()
        {
            var page = await MediaTab();
            var control = Control<UnitVoiceRecorder>(page, 31);
            // The command opens the recorder page modally, and it must be in recording mode.
            await _app.OnMain(() => { control.AddVoiceRecord.Execute(null); return true; });
            var recorder = await Modal<VoiceRecorderPage>();
            Assert.True(recorder.ViewModel.IsRecordingMode);
            // Recording runs for 600 ms so the file gets samples. The save button is found among
            // all descendants by its localized text.
            await Task.Delay(600);
            await _app.OnMain(() =>
            {
                ((IButtonController)Descendants(recorder).OfType<Button>().Single(b => b.Text == ResStrings.SaveVoiceRecord_Btn)).SendClicked();
                return true;
            });
            Assert.True(await _app.WaitUntil(() => !Shell.Current.Navigation.ModalStack.Any()));

            var value = Assert.Single(Value(page.ViewModel.Source, 31).Values);
            var bytes = File.ReadAllBytes(page.ViewModel.GetMediaItemFilePath(value));
            // A canonical WAV file has "RIFF" at offset 0, "WAVE" at 8 and the data size as a
            // little-endian Int32 at 40, after a 44-byte header. For a 1044-byte file that size
            // must read 1000. A header alone would pass that check, hence the demand for more than
            // 44 bytes.
            Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(bytes, 0, 4));
            Assert.Equal("WAVE", System.Text.Encoding.ASCII.GetString(bytes, 8, 4));
            Assert.Equal(bytes.Length - 44, BitConverter.ToInt32(bytes, 40));
            Assert.True(bytes.Length > 44, "no sound recorded");

            // Played back from the form, then deleted there once the user confirms.
            var player = CrossViewModelLocator.Instance.VoiceRecorderViewModel;
            // player is the view model the locator shares with recorder pages, so its state can be
            // polled. Building the page with the value and the form's view model opens it for
            // playback; playback shows as IsPlayingSound or a time other than 00:00:00.
            await _app.OnMain(() => Shell.Current.Navigation.PushAsync(new VoiceRecorderPage(value, page.ViewModel)));
            Assert.True(await _app.WaitUntil(() => player.IsPlayingSound || player.RecordTime != "00:00:00"));
            var playerPage = (VoiceRecorderPage)_app.CurrentPage;
            await _app.OnMain(() => { ((IButtonController)Descendants(playerPage).OfType<Button>().Single(b => b.Text == ResStrings.Stop_Btn)).SendClicked(); return true; });
            Assert.True(await _app.WaitUntil(() => !player.IsPlayingSound));
            // The alert count is taken before deleting, so Answer looks only at alerts raised
            // afterwards.
            var alertsBefore = _app.Alerts.Count;
            // The player page's single toolbar item starts the delete, and its confirmation is
            // answered yes.
            await _app.OnMain(() => { ((IMenuItemController)playerPage.ToolbarItems.Single()).Activate(); return true; });
            await Answer(_app, alertsBefore, ResStrings.ConfirmDeleteVoice_Msg, true);
            // The form page must be current again with field 31 empty and its file gone. The
            // stored record catches up separately, hence the second wait.
            Assert.True(await _app.WaitUntil(() => _app.CurrentPage == page && !Value(page.ViewModel.Source, 31).Values.Any()));
            Assert.False(File.Exists(page.ViewModel.GetMediaItemFilePath(value)));
            Assert.True(await _app.WaitUntil(async () => !Value(await Stored(Bridge), 31).Values.Any()));
            await _app.GoTo("///MapPage", "MapPage");
        }

        [Fact]
        public async Task Pdfs_of_the_record_show_in_the_panel_the_nested_viewer_and_the_viewer_page()
        {
            // A two-page plan, as the media download leaves it in the fields' folders.
            var files = IoCHelper.Instance.GetInstance<IFileAccessService>();
            // Minimal PDF text: a catalog, a page tree with Count 2 and two 200 by 200 pages,
            // enough for the viewers to report two pages.
            var pdf = Encoding.ASCII.GetBytes("%PDF-1.4\n1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj\n2 0 obj << /Type /Pages /Kids [3 0 R 4 0 R] /Count 2 >> endobj\n"
                + "3 0 obj << /Type /Page /Parent 2 0 R /MediaBox [0 0 200 200] >> endobj\n4 0 obj << /Type /Page /Parent 2 0 R /MediaBox [0 0 200 200] >> endobj\n"
                + "trailer << /Root 1 0 R >>\n%%EOF\n");
            // The plan field's formula takes it from the form's media (SET_PDF of the condition's item).
            foreach (var folder in new[] { files.GetMediaDirectoryPath(Survey, Field(33)), files.GetMediaDirectoryPathFormDefinition(Survey) })
            {
                // CreateDirectory does nothing when the folder exists, and WriteAllBytes replaces
                // an earlier plan.pdf.
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(Path.Combine(folder, "plan.pdf"), pdf);
            }
            var page = await MediaTab();

            // Picking, on the first tab, the condition whose item names the plan and its page shows it,
            // with no error on the field.
            var tabs = page.FindByName<Sharpnado.Tabs.TabHostView>("_tabHostView");
            // The condition picker is on tab 0 and the PDF controls on tab 2, so the test switches
            // tabs on the main thread around the selection.
            await _app.OnMain(() => tabs.SelectedIndex = 0);
            var condition = Control<UnitPicker>(page, 5).FindByName<Picker>("LstPicker");
            // FindIndex gives -1 when no item is named Poor. That leaves the picker with no
            // selection, and the wait below then fails.
            await _app.OnMain(() => condition.SelectedIndex = condition.ItemsSource.Cast<ListItemModel>().ToList().FindIndex(i => i.NameEn == "Poor"));
            await _app.OnMain(() => tabs.SelectedIndex = 2);
            var nested = Control<UnitNestedPdfViewer>(page, 34).FindByName<SfPdfViewer>("PdfPreviewControl");
            // Both must hold at once: the plan loaded with its two pages and shown at page 2.
            Assert.True(await _app.WaitUntil(() => nested.PageCount == 2 && nested.PageNumber == 2), "the plan is not shown at its page");
            Assert.Equal("plan.pdf", Value(page.ViewModel.Source, 34).Values.Single().ValueStr);
            Assert.Null(Value(page.ViewModel.Source, 34).ErrorMessage);
            var items = Control<UnitPdfMiniaturePanel>(page, 33).FindByName<StackLayout>("StackDocs").Children.Cast<UnitPdfMiniatureItem>().ToList();
            // The panel lists plan.pdf and then missing.pdf; only plan.pdf was written above, so
            // the second has no file.
            Assert.Equal(new[] { "plan.pdf", "missing.pdf" }, items.Select(i => i.Source.ValueStr));

            // A tap opens the plan in the viewer page; the missing one opens an empty viewer.
            foreach (var (item, pages) in new[] { (items[0], 2), (items[1], 0) })
            {
                // Each miniature is paired with the page count its viewer must report: 2 for the
                // plan and 0 for the missing file.
                await _app.OnMain(() =>
                {
                    // The tap recognizer may sit on the item or on a child, so the item is put
                    // first and every view is searched for the first TapGestureRecognizer.
                    var tap = Descendants(item).OfType<View>().Prepend(item).SelectMany(v => v.GestureRecognizers).OfType<TapGestureRecognizer>().First();
                    tap.SendTapped(item);
                    return true;
                });
                Assert.True(await _app.WaitUntil(() => _app.CurrentPage is PdfViewerPage));
                Assert.Equal(pages, ((PdfViewerPage)_app.CurrentPage).FindByName<SfPdfViewer>("PdfViewerControl").PageCount);
                // Popping back to the form between items makes each tap open a new viewer page.
                await _app.OnMain(() => Shell.Current.Navigation.PopAsync());
                Assert.True(await _app.WaitUntil(() => _app.CurrentPage == page));
            }
            await _app.GoTo("///MapPage", "MapPage");
        }
    }
}

/*
 * Xunit UI tests load a roof inspection from a Data/wizard folder beside this source and work its
 * copy wizards, priority control, checkbox sub-field and WFS-backed pickers. The photo viewer is
 * exercised on the Bridge record instead. Roof tests call LoadRoof, then OpenRoof, and UnloadRoof
 * in a finally block, so the roof data is removed even when an assertion fails. LoadRoof copies
 * list item files into the server data folder and writes lists, forms and records into the local
 * store on the main thread. Fields are found by WizardField numbers, and results are checked on
 * the stored records through Stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Domain.Manager.Data;
using LanraVel.Client.Common.Domain.Manager.FormDefinition;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.Views.Form;
using LanraVel.Client.Common.Views.Form.Factory;
using LanraVel.Client.Common.Views.Form.FormFields;
using LanraVel.Client.Common.Views.Form.FormFields.Forms;
using LanraVel.Client.Common.Views.Form.FormFields.Interfaces;
using LanraVel.Client.Common.Views.Form.FormFields.List;
using LanraVel.Client.Common.Views.Form.FormFields.Media;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition;
using LanraVel.Common.Model.FormDefinition.List;
using Selvedex.Tests.Support;
using Sharpnado.Tabs;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using static Selvedex.Tests.Jobs.Forms.FormsData;

namespace Selvedex.Tests.Jobs.Forms
{
    /// <summary>
    /// The two copy wizards, the photo viewer, the priority control, a checkbox with
    /// its sub-field and WFS lists, on a roof inspection of Data/wizard and the bridge.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class MoreFormJobsTests
    {
        /// <summary>
        /// Roof is the record opened, Slope the record the wizards are checked against, and Poor
        /// the list item the first wizard must set there.
        /// </summary>
        private static readonly Guid Roof = new Guid("7e000000-0000-0000-0000-00000000000a");
        private static readonly Guid Slope = new Guid("7e000000-0000-0000-0000-00000000000b");
        private static readonly Guid Poor = new Guid("1c100000-0000-0000-0000-000000000003");
        /// <summary>
        /// Refit's default System.Text.Json options, used to read the JSON files of the wizard
        /// data.
        /// </summary>
        private static readonly JsonSerializerOptions Json = Refit.SystemTextJsonContentSerializer.GetDefaultJsonSerializerOptions();
        private readonly AppFixture _app;

        public MoreFormJobsTests(AppFixture app) => _app = app;

        /// <summary>
        /// Builds f2000000-0000-0000-0000-0000000000NN with n as two digits, so 3 gives an id
        /// ending 03 and 14 one ending 14. n must be 0 to 99: three digits or a minus sign make the
        /// string the wrong length, and the Guid constructor throws.
        /// </summary>
        private static Guid WizardField(int n) => new Guid($"f2000000-0000-0000-0000-0000000000{n:00}");

        /// <summary>
        /// CallerFilePath supplies this source file's path at compile time, so the folder is
        /// resolved beside the source rather than the build output.
        /// </summary>
        private static string Wizard([CallerFilePath] string file = null) => Path.Combine(Path.GetDirectoryName(file), "Data", "wizard");

        /// <summary>The roof inspection of Data/wizard stored as FormsData stores the others.</summary>
        private async Task LoadRoof()
        {
            await Load(_app);
            // Files of the same name already in the server's listitems folder are overwritten.
            var served = Path.Combine(_app.ServerDataDir, "listitems");
            foreach (var file in Directory.GetFiles(Path.Combine(Wizard(), "listitems")))
                File.Copy(file, Path.Combine(served, Path.GetFileName(file)), true);
            await _app.OnMain(async () =>
            {
                // The user's first mandant is assigned to every form and record read from the
                // files.
                var mandantId = UserManager.Instance.MyUser.Mandants[0].Id;
                foreach (var list in JsonSerializer.Deserialize<List<ListModel>>(File.ReadAllText(Path.Combine(Wizard(), "lists.json")), Json))
                    await LocalStoreHandler.Instance.PutObject(list);
                foreach (var form in JsonSerializer.Deserialize<List<FormDefinitionModel>>(File.ReadAllText(Path.Combine(Wizard(), "forms.json")), Json))
                {
                    form.FormMandants.ForEach(m => m.MandantId = mandantId);
                    await LocalStoreHandler.Instance.PutObject(form);
                }
                // Caches are reloaded after the forms are stored and before the records are
                // prepared and saved.
                await FormDefinitionCacheManager.Instance.ReloadCaches();
                foreach (var record in JsonSerializer.Deserialize<List<SelvedexObjectModel>>(File.ReadAllText(Path.Combine(Wizard(), "records.json")), Json))
                {
                    record.MandantId = mandantId;
                    FormDataManager.Instance.Dispose(record.Id);
                    await FormDataManager.Instance.PrepareUsage(record, false);
                    await FormDataManager.Instance.UpdateLocal(record, true);
                }
                return true;
            });
        }

        /// <summary>Opens the roof inspection and waits until its nested visit is shown too.</summary>
        private async Task<FormPage> OpenRoof()
        {
            var page = Assert.IsType<FormPage>(await Open(_app, Roof));
            // The roof form must contain exactly one nested form. Its content view gets content
            // once the visit is built, and a fixed 300 ms pause follows.
            var visit = AllControls(page).OfType<UnitNestedForm>().Single();
            Assert.True(await _app.WaitUntil(() => visit.FindByName<ContentView>("NestedContentView").Content != null));
            await Task.Delay(300);
            return page;
        }

        /// <summary>
        /// The roof inspection's records go again, as the device drops a form's local data, so the
        /// record lists of the other tests show only theirs.
        /// </summary>
        private async Task UnloadRoof()
        {
            // The map page is shown first, so the roof form is no longer open while its data is
            // deleted.
            await _app.GoTo("///MapPage", "MapPage");
            await _app.OnMain(async () =>
            {
                // Deletes the local data of every form in forms.json, taking the records LoadRoof
                // stored with it.
                foreach (var form in JsonSerializer.Deserialize<List<FormDefinitionModel>>(File.ReadAllText(Path.Combine(Wizard(), "forms.json")), Json))
                    await FormDataManager.Instance.DeleteAllDataForForm(form, false, true);
            });
        }

        [Fact]
        public async Task Copy_wizards_fill_the_parts_from_the_roof_once_confirmed()
        {
            await LoadRoof();
            try
            {
                var page = await OpenRoof();
                // The button of wizard field 3 can start disabled, so the test waits until it is
                // enabled before clicking.
                var button = AllControls(page).OfType<UnitButton>().Single(c => c.Source.FormFieldDefinitionId == WizardField(3)).FindByName<Button>("Button");
                Assert.True(await _app.WaitUntil(() => button.IsEnabled), "the wizard button stays disabled");

                // Cancelled: nothing is copied.
                var alertsBefore = _app.Alerts.Count;
                await _app.OnMain(() => { ((IButtonController)button).SendClicked(); return true; });
                // Declining must copy nothing. With no change to wait for, a fixed pause comes
                // before checking that Slope's field 5 is still empty.
                await Answer(_app, alertsBefore, ResStrings.Wizard_Awn_Confirmation_Msg, false);
                await Task.Delay(300);
                Assert.Empty((await Stored(Slope)).Fields.Single(f => f.FormFieldDefinitionId == WizardField(5)).Values);

                alertsBefore = _app.Alerts.Count;
                await _app.OnMain(() => { ((IButtonController)button).SendClicked(); return true; });
                await Answer(_app, alertsBefore, ResStrings.Wizard_Awn_Confirmation_Msg, true);
                // Polls the stored Slope until field 5 holds one value with the Poor item. On
                // timeout, the message lists every alert raised since the click.
                Assert.True(await _app.WaitUntil(async () => (await Stored(Slope)).Fields.Single(f => f.FormFieldDefinitionId == WizardField(5)).Values.SingleOrDefault()?.ValueListItemId == Poor),
                    string.Join("\n", _app.Alerts.Skip(alertsBefore).Select(a => a.Title + ": " + a.Message)));
                // An alert titled Wizard error after the confirmed run fails the test even if the
                // value arrived.
                Assert.DoesNotContain(_app.Alerts.Skip(alertsBefore), a => a.Title == "Wizard error");

                // GR_AWN_01 reads its own fields: the roof's gutters are unanswered, so the part
                // takes the default item.
                var gutters = new Guid("d216aae2-71bd-4d59-ac20-a270f2d62f47");
                alertsBefore = _app.Alerts.Count;
                await _app.OnMain(() => { ((IButtonController)AllControls(page).OfType<UnitButton>().Single(c => c.Source.FormFieldDefinitionId == WizardField(14)).FindByName<Button>("Button")).SendClicked(); return true; });
                await Answer(_app, alertsBefore, ResStrings.Wizard_Awn_Confirmation_Msg, true);
                // The second wizard is field 14; it passes when Slope's stored gutters field holds
                // the expected item id.
                Assert.True(await _app.WaitUntil(async () => (await Stored(Slope)).Fields.Single(f => f.FormFieldDefinitionId == gutters).Values.SingleOrDefault()?.ValueListItemId == new Guid("5e8786e1-17b1-479a-a1e6-6bbfcb022db6")),
                    string.Join("\n", _app.Alerts.Skip(alertsBefore).Select(a => a.Title + ": " + a.Message)));
            }
            finally
            {
                await UnloadRoof();
            }
        }

        [Fact]
        public async Task Photo_viewer_copies_to_the_gallery_and_an_edit_replaces_the_photo()
        {
            await Load(_app);
            var page = Assert.IsType<FormPage>(await Open(_app, Bridge));
            await _app.OnMain(() => page.FindByName<TabHostView>("_tabHostView").SelectedIndex = 2);
            var control = Control<UnitPhotoFormControl>(page, 30);
            var photos = Value(page.ViewModel.Source, 30);
            // A unique 64 by 48 JPEG in the temp folder, whose path the capture environment
            // variable passes to the photo step.
            var camera = Path.Combine(Path.GetTempPath(), $"camera-{Guid.NewGuid():N}.jpg");
            using (var bitmap = new SKBitmap(64, 48))
            using (var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 90))
            using (var file = File.Create(camera))
                data.SaveTo(file);
            Environment.SetEnvironmentVariable("SELVEDEX_CAPTURE_PHOTO", camera);
            try
            {
                // The sheet handler is registered before AddPhoto runs, so the sheet it opens is
                // answered with the take-photo button.
                Choose(ResStrings.TakePhoto_DialBtn);
                await _app.OnMain(() => { control.AddPhoto.Execute(null); return true; });
                Assert.True(await _app.WaitUntil(() => photos.Values.Count == 1));
            }
            finally
            {
                // Cleared in finally so no later test reads this capture path.
                Environment.SetEnvironmentVariable("SELVEDEX_CAPTURE_PHOTO", null);
            }
            var photo = photos.Values.Single();
            var taken = page.ViewModel.GetMediaItemFilePath(photo);

            await _app.OnMain(() =>
            {
                // The miniature is the first descendant with a tap command other than AddPhoto;
                // running that command opens the viewer.
                var miniature = Descendants(control).OfType<View>().First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.Command != null && t.Command != control.AddPhoto));
                miniature.GestureRecognizers.OfType<TapGestureRecognizer>().First(t => t.Command != null).Command.Execute(null);
                return true;
            });
            PhotoViewerPage viewer = null;
            Assert.True(await _app.WaitUntil(() => (viewer = _app.CurrentPage as PhotoViewerPage) != null), "no viewer");

            // Copied to the device's album under the record's name.
            var outputBefore = _app.Output.Count;
            // outputBefore limits the toast search to output written after the copy starts.
            Choose(ResStrings.CopyPhotoToGallery_Lbl);
            await _app.OnMain(() => { viewer.ToolbarItems.Single().Command.Execute(null); return true; });
            Assert.True(await _app.WaitUntil(() => _app.Output.Skip(outputBefore).Contains("[toast] " + ResStrings.OperationSuccessfull_Toast)));
            var album = Path.Combine(_app.DeviceDir, "storage", "Pictures", "Selvedex");
            // The album must contain a file ending _num1.jpg with the same length as the taken
            // file.
            Assert.Contains(Directory.GetFiles(album), f => Path.GetFileName(f).EndsWith("_num1.jpg") && new FileInfo(f).Length == new FileInfo(taken).Length);

            // Turned a quarter in the editor and left: the edited image replaces the photo (under a
            // new name, taken from the clock to the second, so a user's second later).
            await Task.Delay(1100);
            await _app.OnMain(() =>
            {
                ((IButtonController)Descendants(viewer).OfType<Button>().Single(b => b.Text == "Rotate")).SendClicked();
                return Shell.Current.Navigation.PopAsync();
            });
            // The same value's media path changes once the edited file is in place, and the old
            // file must be gone.
            Assert.True(await _app.WaitUntil(() => page.ViewModel.GetMediaItemFilePath(photo) != taken));
            Assert.False(File.Exists(taken));
            using (var edited = SKBitmap.Decode(page.ViewModel.GetMediaItemFilePath(photo)))
                Assert.Equal((48, 64), (edited.Width, edited.Height));
            // The stored record must carry the value's new file name.
            Assert.True(await _app.WaitUntil(async () => Value(await Stored(Bridge), 30).Values.Single().ValueStr == photo.ValueStr));
            await _app.GoTo("///MapPage", "MapPage");
        }

        [Fact]
        public async Task Priority_shows_the_records_priority_and_a_checkbox_enables_its_sub_field()
        {
            await LoadRoof();
            try
            {
                var page = await OpenRoof();
                // This local helper hides the imported Control. It finds the single T whose field
                // id is WizardField(field), and the cast assumes every T found implements
                // IFormFieldControl.
                T Control<T>(int field) => AllControls(page).OfType<T>().Single(c => ((IFormFieldControl)c).Source.FormFieldDefinitionId == WizardField(field));

                // The record's priority as its arrow, beside the name of the field's value.
                var priority = Control<UnitPriorityControl>(8);
                var labels = Descendants(priority).OfType<Label>().Select(l => l.Text).ToList();
                // The arrow is matched as its glyph string in a label's text, next to a label with
                // the value's name.
                Assert.Contains("\uF106", labels);
                Assert.Contains("Poor", labels);

                // The sub-field sits beside its checkbox, enabled once the box is ticked.
                var checkbox = Control<UnitCheckbox>(10);
                var note = Descendants(checkbox).OfType<UnitEntry>().Single(c => c.Source.FormFieldDefinitionId == WizardField(11));
                // The entry for field 11 must be a direct child of the checkbox's horizontal grid.
                Assert.Same(checkbox.FindByName<Grid>("ChildrenHorizontalLayout"), note.Parent);
                Assert.False(((VisualElement)note).IsEnabled);
                // The entry is enabled right after the switch is toggled, with no wait, and field
                // 10 of the page's record reads true.
                await _app.OnMain(() => checkbox.FindByName<Switch>("Swtch").IsToggled = true);
                Assert.True(((VisualElement)note).IsEnabled);
                Assert.True(page.ViewModel.Source.Fields.Single(f => f.FormFieldDefinitionId == WizardField(10)).ValueBl);
            }
            finally
            {
                await UnloadRoof();
            }
        }

        [Fact]
        public async Task Wfs_items_near_the_record_are_offered_and_a_list_that_fails_to_load_shows_on_its_field()
        {
            await LoadRoof();
            try
            {
                var page = await OpenRoof();
                UnitPicker Picker(int field) => AllControls(page).OfType<UnitPicker>().Single(c => c.Source.FormFieldDefinitionId == WizardField(field));
                // Choices reads the picker's current items on every call, so the waits see later
                // updates; on timeout the message shows the names present.
                string[] Choices(int field) => Picker(field).FindByName<Picker>("LstPicker").ItemsSource.Cast<ListItemModel>().Select(i => i.NameEn).ToArray();

                // The contractors near the roof from the server's WFS list, the nearest chosen.
                Assert.True(await _app.WaitUntil(() => Choices(12).Contains("(GEO) Roofers of Bern")), string.Join(", ", Choices(12)));
                Assert.DoesNotContain("(GEO) Roofers of Zurich", Choices(12));
                Assert.Equal("RB", Picker(12).Source.Values.Single().ValueExternalCode);

                // The server knows no catchments: the field says so.
                Assert.True(await _app.WaitUntil(() => Picker(13).Source.ErrorMessage != null));
                // Field 13 gets an error message instead of items, and it must mention the 404
                // status.
                Assert.Contains("404", Picker(13).Source.ErrorMessage);
            }
            finally
            {
                await UnloadRoof();
            }
        }

        /// <summary>Answers the next action sheet shown with the given button.</summary>
        private static void Choose(string button)
        {
            // A new object as subscriber key lets the handler remove only its own subscription. It
            // unsubscribes on the first sheet, so one call answers one sheet; if no sheet appears,
            // it stays and answers a later one.
            var subscriber = new object();
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, sheet) =>
            {
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName);
                sheet.SetResult(button);
            });
        }
    }
}

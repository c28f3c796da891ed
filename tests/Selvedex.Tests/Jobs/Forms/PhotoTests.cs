/*
 * One Xunit UI test adds two photos to field 30 of the Bridge record, one by camera and one from
 * the gallery, then deletes the first from the photo viewer. Both images are temporary JPEGs whose
 * paths are placed in environment variables. Choose answers the action sheet that AddPhoto opens.
 * Each step runs on the main thread through the fixture and is awaited by polling. The result is
 * checked on the page's view model, the miniature strip, the files and the stored record.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Views.Form;
using LanraVel.Client.Common.Views.Form.Factory;
using LanraVel.Client.Common.Views.Form.FormFields.Media;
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
    /// Photos taken with the camera and picked from the gallery, their miniatures, and one
    /// deleted from the viewer after confirmation.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class PhotoTests
    {
        private readonly AppFixture _app;

        public PhotoTests(AppFixture app) => _app = app;

        /// <summary>A small JPEG as a camera or the gallery gives one.</summary>
        private static string Photo(string name, SKColor color)
        {
            // A new GUID in the name keeps files apart across runs. The bitmap is filled with one
            // color, so the picked photo can be told from the taken one by a pixel.
            var path = Path.Combine(Path.GetTempPath(), $"{name}-{Guid.NewGuid():N}.jpg");
            using (var bitmap = new SKBitmap(64, 48))
            {
                bitmap.Erase(color);
                using (var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 90))
                using (var file = File.Create(path))
                    data.SaveTo(file);
            }
            return path;
        }

        /// <summary>Answers the next action sheet shown with the given button.</summary>
        private static void Choose(string button)
        {
            var subscriber = new object();
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, sheet) =>
            {
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName);
                sheet.SetResult(button);
            });
        }

        [Fact]
        public async Task Photos_are_taken_picked_given_miniatures_and_deleted_once_confirmed()
        {
            await Load(_app);
            var page = Assert.IsType<FormPage>(await Open(_app, Bridge));
            await _app.OnMain(() => page.FindByName<TabHostView>("_tabHostView").SelectedIndex = 2);
            var control = Control<UnitPhotoFormControl>(page, 30);
            var photos = Value(page.ViewModel.Source, 30);
            // Red goes to the camera and blue to the gallery; both paths are cleared in finally so
            // later tests do not read them.
            Environment.SetEnvironmentVariable("SELVEDEX_CAPTURE_PHOTO", Photo("camera", SKColors.Red));
            Environment.SetEnvironmentVariable("SELVEDEX_PICK_PHOTO", Photo("gallery", SKColors.Blue));
            try
            {
                // Each Choose answers only the next sheet, so it is registered right before its
                // AddPhoto. The count wait between the two keeps the second sheet from being
                // answered by the first handler.
                Choose(ResStrings.TakePhoto_DialBtn);
                await _app.OnMain(() => { control.AddPhoto.Execute(null); return true; });
                Assert.True(await _app.WaitUntil(() => photos.Values.Count == 1));
                Choose(ResStrings.PickFromGallery_DialBtn);
                await _app.OnMain(() => { control.AddPhoto.Execute(null); return true; });
                Assert.True(await _app.WaitUntil(() => photos.Values.Count == 2));
            }
            finally
            {
                Environment.SetEnvironmentVariable("SELVEDEX_CAPTURE_PHOTO", null);
                Environment.SetEnvironmentVariable("SELVEDEX_PICK_PHOTO", null);
            }

            // Each photo is a file of the field with its miniature; the record is saved with both.
            var taken = photos.Values.OrderBy(v => v.Order).ToList();
            // Sorted by Order, the test treats the camera photo as first and the gallery photo as
            // second, and each must have a file and a path naming a miniature.
            foreach (var photo in taken)
            {
                Assert.True(File.Exists(page.ViewModel.GetMediaItemFilePath(photo)));
                Assert.Contains("miniature", page.ViewModel.GetMiniatureFilePath(photo));
            }
            using (var picked = SKBitmap.Decode(page.ViewModel.GetMediaItemFilePath(taken[1])))
                Assert.True(picked.GetPixel(32, 24).Blue > 200);
            Assert.True(await _app.WaitUntil(async () => Value(await Stored(Bridge), 30).Values.Count == 2));

            // The first one opens in the viewer and is deleted there, once the user confirms.
            await _app.OnMain(() =>
            {
                var miniature = Descendants(control).OfType<View>().First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.Command != null && t.Command != control.AddPhoto));
                miniature.GestureRecognizers.OfType<TapGestureRecognizer>().First(t => t.Command != null).Command.Execute(null);
                return true;
            });
            PhotoViewerPage viewer = null;
            // The viewer is taken from a NavigationPage's current page on the navigation stack, or
            // else from the fixture's current page.
            Assert.True(await _app.WaitUntil(() => (viewer = Shell.Current.Navigation.NavigationStack.OfType<NavigationPage>().Select(n => n.CurrentPage).OfType<PhotoViewerPage>().LastOrDefault()
                                                    ?? _app.CurrentPage as PhotoViewerPage) != null), "no viewer");
            var alertsBefore = _app.Alerts.Count;
            // Delete is chosen on the toolbar's sheet, then the confirmation is answered yes.
            Choose(ResStrings.Delete_Btn);
            await _app.OnMain(() => { viewer.ToolbarItems.Single().Command.Execute(null); return true; });
            await Answer(_app, alertsBefore, ResStrings.ConfirmDeletePhoto_Msg, true);
            Assert.True(await _app.WaitUntil(() => photos.Values.Count == 1));
            // The miniature strip must shrink to one child as well as the field's values.
            Assert.True(await _app.WaitUntil(() => (control.FindByName<ScrollView>("ScrollMiniatures").Content as StackLayout)?.Children.Count == 1), "the deleted photo's miniature is still shown");
            // The first photo's file is removed, and the stored record keeps only the second
            // photo.
            Assert.False(File.Exists(page.ViewModel.GetMediaItemFilePath(taken[0])));
            Assert.True(await _app.WaitUntil(async () => Value(await Stored(Bridge), 30).Values.Single().ValueStr == taken[1].ValueStr));
            await _app.GoTo("///MapPage", "MapPage");
        }
    }
}

/*
 * Drives the offline maps page's view model through downloading, retrying, unzipping, deleting and
 * failing, against zips that the constructor writes once into the fixture's server data folder.
 * Setup clears any tile folders left from earlier tests, saves an approved device with one map
 * layer carrying the given packages, opens the page from the flyout and loads its view model.
 * Download presses a package's button and polls until the device in the local store has caught up
 * with the in-memory statuses. PartRequests decides which zip-part attempts fail, and every test
 * calls Leave in finally to restore the start device and return to the map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.Services.Interfaces;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.ViewModels.UserProfil;
using LanraVel.Client.Common.Views.Map;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.Map;
using LanraVel.Common.Model.User;
using Selvedex.Tests.Support;
using Unit.Common.Model.Map.Layers.Tile;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace Selvedex.Tests.Jobs.Import
{
    /// <summary>
    /// Offline maps (I2) from behind the licence: the setup stores an approved device with its map
    /// layer and offline packages, the server stand-in serves each material's zip from its data
    /// folder (maps/&lt;materialId&gt;.zip), and the offline maps page's view model is driven as
    /// its buttons drive it.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class OfflineMapsTests
    {
        /// <summary>
        /// The last segment of the zip-part download route, which PartRequests matches to pick out
        /// the requests it counts and makes fail.
        /// </summary>
        private const string PartRoute = "DownloadZipOfflineMapMaterialPart";
        /// <summary>
        /// The ids are random for each run but static, so all test instances in the run share them
        /// and the zips written under them.
        /// </summary>
        private static readonly Guid LayerId = Guid.NewGuid(), Bern = Guid.NewGuid(), Thun = Guid.NewGuid(), Biel = Guid.NewGuid();
        private static readonly Guid Bern12 = Guid.NewGuid(), Bern13 = Guid.NewGuid(), Thun12 = Guid.NewGuid(), Biel12 = Guid.NewGuid(), Biel13 = Guid.NewGuid();
        /// <summary>
        /// Filled once per process by WriteServerData; Material reads a material's zip size from
        /// it, so it throws KeyNotFoundException for any id that has no zip written.
        /// </summary>
        private static readonly Dictionary<Guid, long> ZipSizes = new Dictionary<Guid, long>();

        private readonly AppFixture _app;

        public OfflineMapsTests(AppFixture app)
        {
            _app = app;
            // xUnit builds a new instance for each test, so this runs every time; a non-empty
            // ZipSizes makes every call after the first return at once.
            WriteServerData();
        }

        private static string OfflineFolder => IoCHelper.Instance.GetInstance<IFileAccessService>().OfflineDirectoryPath;

        /// <summary>Each material's zip holds its tiles as z/x/y.png.</summary>
        private void WriteServerData()
        {
            if (ZipSizes.Count > 0)
                return;
            var folder = Directory.CreateDirectory(Path.Combine(_app.ServerDataDir, "maps")).FullName;
            // With no tiles, the file written is plain text rather than a zip, which is how Biel13
            // is made to fail at unzipping; otherwise each entry gets five bytes, a PNG-like
            // header followed by the length of the tile's path.
            void Zip(Guid materialId, params string[] tiles)
            {
                var path = Path.Combine(folder, materialId + ".zip");
                if (tiles.Length == 0)
                    File.WriteAllText(path, "not a zip");
                else
                    using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
                        foreach (var tile in tiles)
                            using (var stream = zip.CreateEntry(tile).Open())
                                stream.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', (byte)tile.Length });
                // Stores the real file length, so ZipFileSize in the models matches what the
                // server serves.
                ZipSizes[materialId] = new FileInfo(path).Length;
            }
            // The tile paths match the ranges given to Material below, e.g. Bern12 covers x 2140
            // to 2141 at y 1434, zoom 12, which gives two entries.
            Zip(Bern12, "12/2140/1434.png", "12/2141/1434.png");
            Zip(Bern13, "13/4280/2868.png");
            Zip(Thun12, "12/2142/1434.png");
            Zip(Biel12, "12/2143/1434.png");
            Zip(Biel13);
        }

        /// <summary>
        /// Every material covers a single row of tiles, so TilesCount is x1 - x0 + 1; for 2140 to
        /// 2141 that is 2.
        /// </summary>
        private static OfflineMapMaterialModel Material(Guid id, Guid packageId, short z, int x0, int x1, int y) => new OfflineMapMaterialModel
        {
            Id = id, OfflineMapPackageId = packageId, Name = $"Zoom {z}", Z = z, TileStartX = x0, TileEndX = x1, TileStartY = y, TileEndY = y,
            TilesCount = x1 - x0 + 1, ZipFileName = id + ".zip", ZipFileSize = ZipSizes[id],
        };

        private static OfflineMapPackageModel Package(Guid id, string name, params OfflineMapMaterialModel[] materials) => new OfflineMapPackageModel
        {
            Id = id, NameEn = name, NameDe = name, NameFr = name, NameIt = name, Version = 1, TileFormat = "image/png", OfflineMapMaterials = materials.ToList(),
        };

        /// <summary>
        /// Behind the licence: an approved device whose map layer carries the given offline
        /// packages, as an approved device holds them.
        /// </summary>
        private async Task<OfflineMapsViewModel> Setup(params OfflineMapPackageModel[] packages)
        {
            // Deletes each package's tile folder so that the File.Exists checks see only the tiles
            // this test downloads.
            foreach (var package in new[] { Bern, Thun, Biel })
                if (Directory.Exists(Path.Combine(OfflineFolder, package.ToString())))
                    Directory.Delete(Path.Combine(OfflineFolder, package.ToString()), true);
            await _app.StoreApprovedDevice();
            await _app.OnMain(() =>
            {
                // Replaces all of the device's layers with this single layer; the save that
                // follows persists it, and Download later reads it back from the local store.
                UserManager.Instance.MyDevice.MapLayers = new List<MapLayerModel>
                {
                    new MapLayerModel { Id = LayerId, LayerName = "Orthophoto", TileType = TileLayerType.Geopackage, Order = "1", OfflineMapPackagesModel = packages.ToList() },
                };
                return UserManager.Instance.SaveUserAndDevice();
            });

            // The page is reached from the flyout.
            await _app.OnMain(() =>
            {
                // The flyout item is found by its localized title, so Single throws if no item, or
                // more than one, has that title.
                Shell.Current.CurrentItem = Shell.Current.Items.Single(i => i.Title == ResStrings.OfflineMapsPage_Ttl);
                return Task.CompletedTask;
            });
            Assert.True(await _app.WaitUntil(() => _app.CurrentPage?.GetType().Name == "OfflineMapsPage"));
            var vm = CrossViewModelLocator.Instance.OfflineMapsViewModel;
            await _app.OnMain(() =>
            {
                // Loaded only after the device has been saved and the page shown; the tests then
                // read OfflinePackages from it.
                vm.LoadViewModel();
                return Task.CompletedTask;
            });
            return vm;
        }

        private async Task Leave()
        {
            // Serializing and then deserializing gives the import its own copy, so nothing done to
            // the imported device can reach the fixture's StartDevice.
            await _app.OnMain(() => UserManager.Instance.ImportServerVersion(JsonSerializer.Deserialize<DeviceModel>(JsonSerializer.Serialize(_app.StartDevice))));
            await _app.GoTo("///MapPage", "MapPage");
        }

        /// <summary>Starts the package's download as its button does and waits until every material has settled on the device.</summary>
        private async Task<List<OfflineMapMaterialModel>> Download(OfflineMapsViewModel vm, Guid packageId)
        {
            var package = vm.OfflinePackages.Single(p => p.Source.Id == packageId);
            Assert.True(package.IsDownloadVisible);
            await _app.OnMain(() =>
            {
                package.DownloadPackageCommand.Execute(null);
                return Task.CompletedTask;
            });
            List<OfflineMapMaterialModel> stored = null;
            Assert.True(await _app.WaitUntil(async () =>
            {
                var device = await LocalStoreHandler.Instance.GetObject<DeviceModel>("MyDevice");
                stored = device.MapLayers.SelectMany(l => l.OfflineMapPackagesModel).Single(p => p.Id == packageId).OfflineMapMaterials;
                // Settled means that every in-memory material has stopped processing and has left
                // NotDownloaded, and that each stored material's status equals its in-memory twin,
                // so the persisted state is checked as well as the UI's; the list from the last
                // poll is returned.
                return package.Source.OfflineMapMaterials.All(m => !m.IsProcessing && m.DownloadStatus != OfflineMapDownloadStatus.NotDownloaded)
                       && stored.All(s => s.DownloadStatus == package.Source.OfflineMapMaterials.Single(m => m.Id == s.Id).DownloadStatus);
            }));
            return stored;
        }

        /// <summary>
        /// For example, Tile(Bern, 12, 2140, 1434) is OfflineFolder/&lt;Bern
        /// id&gt;/12/2140/1434.png.
        /// </summary>
        private static string Tile(Guid packageId, int z, int x, int y) => Path.Combine(OfflineFolder, packageId.ToString(), z.ToString(), x.ToString(), $"{y}.png");

        [Fact]
        public async Task Download_from_the_page_retries_a_part_five_times_unzips_the_tiles_stores_the_status_and_offers_the_layer_on_the_map()
        {
            var vm = await Setup(Package(Bern, "Bern", Material(Bern12, Bern, 12, 2140, 2141, 1434), Material(Bern13, Bern, 13, 4280, 4280, 2868)));
            try
            {
                List<OfflineMapMaterialModel> stored;
                // Attempts 1 to 5 at each Bern12 part are sent to part -1 and fail; the sixth goes
                // through, so the single part 0 is requested six times while Bern13's part is
                // requested once.
                using (var parts = new PartRequests(PartRoute, (id, part, attempt) => id == Bern12 && attempt <= 5))
                {
                    stored = await Download(vm, Bern);
                    Assert.Equal(new[] { 0, 0, 0, 0, 0, 0 }, parts.PartsOf(Bern12));
                    Assert.Equal(new[] { 0 }, parts.PartsOf(Bern13));
                }
                Assert.All(stored, m => Assert.Equal(OfflineMapDownloadStatus.UpToDate, m.DownloadStatus));
                foreach (var tile in new[] { Tile(Bern, 12, 2140, 1434), Tile(Bern, 12, 2141, 1434), Tile(Bern, 13, 4280, 2868) })
                    Assert.True(File.Exists(tile), tile);
                // The downloaded zips must not stay in the offline folder after they are unzipped.
                Assert.False(File.Exists(Path.Combine(OfflineFolder, $"{Bern12}.zip")) || File.Exists(Path.Combine(OfflineFolder, $"{Bern13}.zip")));
                var package = vm.OfflinePackages.Single();
                Assert.True(package.IsUpToDate && package.IsDeleteVisible);

                // The layer serves the tiles and the map offers it among its own maps.
                var layer = UserManager.Instance.MyDevice.MapLayers.Single();
                // The layer gives a path only for a tile that was downloaded; x 2142 lies outside
                // Bern's materials, so it gets null.
                Assert.Equal(Tile(Bern, 12, 2141, 1434), layer.GetPathToLocalTile(2141, 1434, 12));
                Assert.Null(layer.GetPathToLocalTile(2142, 1434, 12));
                await _app.GoTo("///MapPage", "MapPage");
                var ownMaps = await _app.OnMain(() =>
                {
                    var page = (MapPage)_app.CurrentPage;
                    // The map list button is the only Frame holding an Image that has a gesture
                    // recognizer; tapping it fills LstMaps, whose own maps group must include the
                    // layer.
                    var button = page.Descendants().OfType<Frame>().Single(f => f.Content is Image && f.GestureRecognizers.Count > 0);
                    ((TapGestureRecognizer)button.GestureRecognizers[0]).SendTapped(button);
                    return ((List<MapMaterialMenuGroup>)page.FindByName<ListView>("LstMaps").ItemsSource).Single(g => g.Name == ResStrings.OwnMaps_Ttl);
                });
                Assert.Contains(ownMaps, item => item.Source.Id == LayerId);
            }
            finally
            {
                await Leave();
            }
        }

        [Fact]
        public async Task Delete_after_confirmation_removes_only_the_packages_own_tiles()
        {
            var vm = await Setup(Package(Bern, "Bern", Material(Bern12, Bern, 12, 2140, 2141, 1434), Material(Bern13, Bern, 13, 4280, 4280, 2868)),
                                 Package(Thun, "Thun", Material(Thun12, Thun, 12, 2142, 2142, 1434)));
            try
            {
                await Download(vm, Bern);
                await Download(vm, Thun);
                var bern = vm.OfflinePackages.Single(p => p.Source.Id == Bern);

                // The first pass declines the confirmation and the second accepts it, so the same
                // package is deleted only on the second answer.
                for (var accept = 0; accept < 2; accept++)
                {
                    // Counting alerts first lets WaitForAlert return the alert this delete raises
                    // rather than an older one.
                    var alertsBefore = _app.Alerts.Count;
                    await _app.OnMain(() =>
                    {
                        bern.DeleteMapPackage();
                        return Task.CompletedTask;
                    });
                    var confirm = await _app.WaitForAlert(alertsBefore, ResStrings.DeletePackageData_Msg);
                    Assert.NotNull(confirm);
                    confirm.SetResult(accept == 1);
                    if (accept == 0)
                    {
                        // Waits half a second before checking that declining left Bern's tiles in
                        // place.
                        await Task.Delay(500);
                        Assert.True(File.Exists(Tile(Bern, 12, 2140, 1434)));
                    }
                }

                // Polls the stored device until every Bern material is NotDownloaded again.
                Assert.True(await _app.WaitUntil(async () =>
                    (await LocalStoreHandler.Instance.GetObject<DeviceModel>("MyDevice")).MapLayers.Single().OfflineMapPackagesModel.Single(p => p.Id == Bern)
                        .OfflineMapMaterials.All(m => m.DownloadStatus == OfflineMapDownloadStatus.NotDownloaded)));
                // Bern's zoom folders are gone, while Thun's tile and its UpToDate status are
                // kept.
                Assert.False(Directory.Exists(Path.Combine(OfflineFolder, Bern.ToString(), "12")));
                Assert.False(Directory.Exists(Path.Combine(OfflineFolder, Bern.ToString(), "13")));
                Assert.True(File.Exists(Tile(Thun, 12, 2142, 1434)));
                Assert.Equal(OfflineMapDownloadStatus.UpToDate, vm.OfflinePackages.Single(p => p.Source.Id == Thun).Source.OfflineMapMaterials.Single().DownloadStatus);
                Assert.Null(UserManager.Instance.MyDevice.MapLayers.Single().GetPathToLocalTile(2140, 1434, 12));
            }
            finally
            {
                await Leave();
            }
        }

        [Fact]
        public async Task A_part_failing_six_times_and_a_zip_that_does_not_open_leave_their_failed_states_on_the_device()
        {
            var vm = await Setup(Package(Biel, "Biel", Material(Biel12, Biel, 12, 2143, 2143, 1434), Material(Biel13, Biel, 13, 4286, 4286, 2868)));
            try
            {
                List<OfflineMapMaterialModel> stored;
                // Every attempt at Biel12 fails, while Biel13 is served as a file that is not a
                // zip.
                using (var parts = new PartRequests(PartRoute, (id, part, attempt) => id == Biel12))
                {
                    stored = await Download(vm, Biel);
                    // Six requests for part 0, the first attempt plus five retries, before the
                    // material is given up.
                    Assert.Equal(Enumerable.Repeat(0, 6), parts.PartsOf(Biel12));
                }
                Assert.Equal(OfflineMapDownloadStatus.DownloadingFailed, stored.Single(m => m.Id == Biel12).DownloadStatus);
                Assert.Equal(OfflineMapDownloadStatus.UnzippingFailed, stored.Single(m => m.Id == Biel13).DownloadStatus);
                var package = vm.OfflinePackages.Single();
                // Both failed materials carry an error message, and the package can still be
                // deleted.
                Assert.All(package.Source.OfflineMapMaterials, m => Assert.False(string.IsNullOrEmpty(m.ErrorMessage)));
                Assert.True(package.IsDeleteVisible);
                Assert.False(File.Exists(Tile(Biel, 12, 2143, 1434)));
            }
            finally
            {
                await Leave();
            }
        }
    }
}

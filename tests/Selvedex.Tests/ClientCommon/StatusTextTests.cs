/*
 * Checks the text that each status gets in the import and offline map lists.
 * ImportPackageStatusHelper maps an ImportPackageStatus to a ResStrings text, and the two value
 * converters do the same for bindings. The converters are called here as a binding would call
 * them, with string as the target type and the invariant culture. Expected values are the
 * ResStrings properties themselves, so the checks do not depend on the resources' language.
 */
using System;
using System.Globalization;
using LanraVel.Client.Common.Models;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Views.Converters;
using LanraVel.Common.Model.Enums;
using Xunit;

namespace Selvedex.Tests.ClientCommon
{
    /// <summary>
    /// The texts that the import and offline map lists show for a status.
    /// </summary>
    public class StatusTextTests
    {
        [Fact]
        public void ImportStatusesOfBothLifecyclesGetTheirText()
        {
            Assert.Equal(ResStrings.ReadyForDownload, ImportPackageStatusHelper.GetStatusResString(ImportPackageStatus.ToImport));
            Assert.Equal(ResStrings.PackageUpToDate, ImportPackageStatusHelper.GetStatusResString(ImportPackageStatus.Imported));
            Assert.Equal(ResStrings.ImportPackageStatus_UnzipMediaFailed, ImportPackageStatusHelper.GetStatusResString(ImportPackageStatus.ErrorWhileUnziping));
            // Without this, a missing resource could leave both sides empty and the equality above
            // would still pass.
            Assert.False(string.IsNullOrEmpty(ResStrings.PackageUpToDate));
            // A value that names no ImportPackageStatus member is rejected with
            // ArgumentOutOfRangeException rather than given a fallback text.
            Assert.Throws<ArgumentOutOfRangeException>(() => ImportPackageStatusHelper.GetStatusResString((ImportPackageStatus)77));
        }

        [Fact]
        public void ImportStatusConverterGivesNoTextWithoutStatus()
        {
            var converter = new ImportPackageStatusToStringConverter();

            // With no status the converter gives null, not an empty text.
            Assert.Null(converter.Convert(null, typeof(string), null, CultureInfo.InvariantCulture));
            Assert.Equal(ResStrings.ImportPackageStatus_DownloadingMedia, converter.Convert(ImportPackageStatus.Downloading, typeof(string), null, CultureInfo.InvariantCulture));
        }

        [Fact]
        public void OfflineMapStatusConverterShowsAnInterruptedDownloadAsToDownload()
        {
            var converter = new DownloadStatusToStringConverter();

            // DownloadMandatory gets ReadyForDownload, the same text that
            // ImportPackageStatus.ToImport gets above.
            Assert.Equal(ResStrings.ReadyForDownload, converter.Convert(OfflineMapDownloadStatus.DownloadMandatory, typeof(string), null, CultureInfo.InvariantCulture));
            Assert.Equal(ResStrings.UnzippingFailed, converter.Convert(OfflineMapDownloadStatus.UNZIP_FAILED, typeof(string), null, CultureInfo.InvariantCulture));
            Assert.Equal(ResStrings.PackageUpToDate, converter.Convert(OfflineMapDownloadStatus.AVAILABLE, typeof(string), null, CultureInfo.InvariantCulture));
        }
    }
}

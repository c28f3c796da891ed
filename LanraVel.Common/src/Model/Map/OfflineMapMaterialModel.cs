/*
 * Describes one rectangular block of map tiles at a single zoom level Z, spanning
 * TileStartX..TileEndX and TileStartY..TileEndY, tied to an offline map package by
 * OfflineMapPackageId, along with its local zip file and download state. DownloadStatus drives the
 * three derived flags IsDownloaded, IsInError and IsProcessing. ErrorMessage and
 * ZipFileDownloadingIndex also raise change notifications through Set.
 */
using System;
using System.Text.Json.Serialization;
using LanraVel.Common.Framework.Model;
using LanraVel.Common.Model.Enums;

namespace LanraVel.Common.Model.Map
{
    public class OfflineMapMaterialModel : NotifyPropertyChangedBaseModel
    {
        private OfflineMapDownloadStatus _downloadStatus;
		private string _errorMessage;
		private int _zipFileDownloadingIndex;

		[JsonIgnore, Newtonsoft.Json.JsonIgnore]
        public override bool EnablePropertyChanged { get; set; }

        public Guid OfflineMapPackageId { get; set; }

		public string Name { get; set; }

		public int TilesCount { get; set; }

		public short Z { get; set; }

		public int TileStartX { get; set; }

		public int TileStartY { get; set; }

		public int TileEndX { get; set; }

		public int TileEndY { get; set; }

		#region Local

		public string ZipFileName { get; set; }

		public long ZipFileSize { get; set; }

		public OfflineMapDownloadStatus DownloadStatus
		{
			get { return _downloadStatus; }
			set
			{
				Set(ref _downloadStatus, value);
				// The three flags below have no setters of their own, so bindings only refresh
				// when this setter announces them after the status changes.
				NotifyPropertyChanged(nameof(IsDownloaded));
				NotifyPropertyChanged(nameof(IsInError));
				NotifyPropertyChanged(nameof(IsProcessing));
			}
		}

		/// <example>The operation timed out</example>
		public string ErrorMessage
		{
			get { return _errorMessage; }
			set { Set(ref _errorMessage, value); }
		}

        /// <summary>ZipSize / fileSizeToDownload</summary>
        public int ZipFileDownloadParts { get; set; }

		/// <summary>The item zip part = 2 in download of zip parts [0..6]</summary>
		public int ZipFileDownloadingIndex
		{
			get { return _zipFileDownloadingIndex; }
			set { Set(ref _zipFileDownloadingIndex, value); }
		}

		/// <summary>
		/// NewVersionAvailable still counts as downloaded, so an older local copy of these tiles
		/// stays usable for lookups.
		/// </summary>
		public bool IsDownloaded { get => DownloadStatus == OfflineMapDownloadStatus.UpToDate || DownloadStatus == OfflineMapDownloadStatus.NewVersionAvailable; }

		public bool IsInError { get => DownloadStatus == OfflineMapDownloadStatus.DownloadingFailed || DownloadStatus == OfflineMapDownloadStatus.UnzippingFailed; }

		public bool IsProcessing { get => DownloadStatus == OfflineMapDownloadStatus.Downloading || DownloadStatus == OfflineMapDownloadStatus.Unzipping; }

		#endregion Local
	}
}

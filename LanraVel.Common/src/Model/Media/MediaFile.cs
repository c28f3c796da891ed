/*
 * Pairs a media file's metadata with its raw byte content.
 */
namespace LanraVel.Common.Model.Media
{
	public class MediaFile
	{
		public MediaFileMetadata MetadataInfo { get; set; }

		public byte[] Content { get; set; }
	}
}

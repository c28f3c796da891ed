using LanraVel.Common.Model.DataImport;
using LanraVel.Common.Model.FormDefinition.Metadata;
using LanraVel.Common.Model.User;
using System;
using System.Collections.Generic;

namespace LanraVel.Common.Model.Metadata
{
	/// <summary>
	/// Server answer to MobileMetadataRequest. The lists start empty, so they are not null unless
	/// set to null.
	/// </summary>
	public class MobileMetadataResponse
	{
		/// <summary>
		/// If true the device must terminate because 
		/// the app version was terminated, or device, or user was disabled
		/// </summary>
		public bool UserRightsChanged { get; set; }

		/// <summary>
		/// Notice for a more up-to-date version of the apps (after each sync)
		/// </summary>
		public bool SuggestUpdate { get; set; }

		/// <summary>
		/// The user doesn't have the choice, he cannot move (next panel until he doesn't update)
		/// </summary>
		public bool ForceUpdate { get; set; }

		/// <summary>
		/// Kept for older apps. Newer apps read SuggestUpdate and ForceUpdate.
		/// </summary>
		[Obsolete("since v2.19.0, use SuggestUpdate & ForceUdpate instead of")]
		public bool IsAppLastVersion { get; set; }

		public DeviceModel Device { get; set; }

		public List<FormMetadata> FormMetadataList { get; set; } = new List<FormMetadata>();

		public List<ImportPackageModel> PackagesMetadata { get; set; } = new List<ImportPackageModel>();

		[Obsolete]
		public List<Guid> FormDataList { get; set; } = new List<Guid>();

		/// <summary>
		/// Send the list of new items only for their guids (it could be change soon)
		/// except for ReportedProblems
		/// </summary>
		public List<Guid> RoleRelatedObjectIds { get; set; } = new List<Guid>();

		/// <summary>
		/// Send the list of new items only for their guids (it could be change soon)
		/// except for ReportedProblems
		/// </summary>
		public List<Guid> PackageRelatedObjectIds { get; set; } = new List<Guid>();

		public DateTimeOffset Timestamp { get; set; }
	}

	/// <summary>
	/// Older response shape, with full FormDataMetadata items instead of ids. Its lists have no
	/// initializer and can be null.
	/// </summary>
	public class MobileMetadataResponseOld
	{
		public bool IsAppLastVersion { get; set; }

		public DeviceModel Device { get; set; }

		public List<FormMetadata> FormMetadataList { get; set; }

		public List<ImportPackageModel> PackagesMetadata { get; set; }

		public List<FormDataMetadata> FormDataList { get; set; }

		public DateTimeOffset Timestamp { get; set; }
	}

}

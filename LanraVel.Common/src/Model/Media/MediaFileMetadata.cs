/*
 * Links a media file to its form definition, field definition and form data, with optional field
 * and history ids, file name, type, and whether and since when it is missing server side.
 */
using System;
using LanraVel.Common.Model.Enums;

namespace LanraVel.Common.Model.Media
{
	public class MediaFileMetadata
	{
		public Guid FormDefinitionId { get; set; }

		public Guid FormFieldDefinitionId { get; set; }

		public Guid? FormDataFieldId { get; set; }

		public Guid? FormDataFieldHistId { get; set; }

		public Guid FormDataId { get; set; }

		public FormFieldType MediaType { get; set; }

		public string FileName { get; set; }

		public bool IsMissingServerSide { get; set; }

		public bool IsMiniature { get; set; }

		public DateTimeOffset? IsMissingSince { get; set; }

		public MediaFileType Type { get; set; }
	}
}

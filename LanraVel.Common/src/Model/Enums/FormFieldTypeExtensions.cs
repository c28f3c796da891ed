/*
 * Classifies FormFieldType values for form handling: whether a field takes input, holds media,
 * stores its content as list item values, and which MediaFileType an upload of it has. Each check
 * is a switch with a default branch. Any value not listed, including one added to the enum later,
 * counts as an input field, as non-media and as not list-valued, and maps to MediaFileType.None.
 */
namespace LanraVel.Common.Model.Enums
{
    public static class FormFieldTypeExtensions
    {
        /// <summary>
        /// Only the three display types Group, Label and LabelNumeric are not input fields.
        /// </summary>
        public static bool IsInputField(this FormFieldType fieldType)
        {
            switch (fieldType)
            {
                case FormFieldType.Group:
                case FormFieldType.Label:
                case FormFieldType.LabelNumeric:
                    return false;
                default:
                    return true;
            }
        }

        public static bool IsMedia(this FormFieldType fieldType)
        {
            switch (fieldType)
            {
                case FormFieldType.Photo:
                case FormFieldType.PdfViewer:
                case FormFieldType.NestedPdfViewer:
                case FormFieldType.Voice:
                case FormFieldType.Signature:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Covers the five media types plus the selection, sub-form, user group and priority types
        /// listed.
        /// </summary>
        public static bool IsListItemValueType(this FormFieldType fieldType)
        {
            switch (fieldType)
            {
                case FormFieldType.Photo:
                case FormFieldType.PdfViewer:
                case FormFieldType.NestedPdfViewer:
                case FormFieldType.Voice:
                case FormFieldType.Signature:
                case FormFieldType.Axis:
                case FormFieldType.List:
                case FormFieldType.TreeView:
                case FormFieldType.SegmentedControl:
                case FormFieldType.SubForm:
                case FormFieldType.UserGroup:
                case FormFieldType.NestedForm:
                case FormFieldType.Priority:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// MapFile maps to Picture even though IsMedia does not list it; any other unlisted type
        /// falls through to None.
        /// </summary>
        public static MediaFileType ToMediaFileType(this FormFieldType fieldType)
        {
            switch (fieldType)
            {
                case FormFieldType.Photo:
                    return MediaFileType.Picture;
                case FormFieldType.Voice:
                    return MediaFileType.Voice;
                case FormFieldType.MapFile:  // Image on a map : upload a picture
                    return MediaFileType.Picture;
                case FormFieldType.PdfViewer:
                case FormFieldType.NestedPdfViewer:
                    return MediaFileType.Document;
                case FormFieldType.Signature:
                    return MediaFileType.Signature;
            }
            return MediaFileType.None;
        }
    }
}

/*
 * Media kinds numbered 0 to 5; aliases share values, and Document and Pdf both equal 4.
 */
using System;
namespace LanraVel.Common.Model.Enums
{
    public enum MediaFileType
    {
        None = 0,
        Unknown = None,
        Picture = 1,
        Photo = Picture,
        Voice = 2,
        Sound = Voice,
        AudioRecFile = Voice,
        Signature = 3,
        /// <summary>
        /// Obsolete alias with the same value as Pdf.
        /// </summary>
        [Obsolete("Use Pdf instead. For retrocompatibility")]
        Document = 4,
        Pdf = 4,
        Skizze = 5,
        Drawing = Skizze
    }
}

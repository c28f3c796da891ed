/*
 * Shared read-only Xamarin.Forms colors: an accent, two text colors, a translucent disabled
 * overlay and one color per named environment.
 */
using Xamarin.Forms;


namespace LanraVel.Client.Common
{
    public static class SelvedexColors
    {
        /// <summary>
        /// Integer channels run from 0 to 255, so alpha 255 makes these three colors fully opaque.
        /// </summary>
        public static readonly Color AccentColor = Color.FromRgba(69, 123, 157, 255);
        public static readonly Color InverseTextColor = Color.FromRgba(241, 250, 238, 255);
        public static readonly Color BaseTextColor = Color.FromRgba(55, 71, 79, 255);

        /// <summary>
        /// Eight hex digits are read as ARGB, giving alpha AA (170 of 255) over white.
        /// </summary>
        public static readonly Color DisabledBackgroundColor = Color.FromHex("#AAFFFFFF");

        public static readonly Color ProductionColor = Color.FromHex("#283441");
        public static readonly Color StagingColor = Color.FromHex("#777100");
        public static readonly Color TrainingColor = Color.FromHex("#293A23");
        public static readonly Color TestingColor = Color.FromHex("#330000");
        public static readonly Color DevelopmentColor = Color.FromHex("#35202A");
    }
}

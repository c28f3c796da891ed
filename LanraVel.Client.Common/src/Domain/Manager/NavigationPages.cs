/*
 * Route names for Shell navigation; nameof makes each value equal to its field name, so MapPage
 * holds "MapPage".
 */
using LanraVel.Client.Common.Views.Map;
using LanraVel.Client.Common.Views.UserProfile;

using LanraVel.Client.Common.Views.List;

namespace LanraVel.Client.Common.Domain.Manager
{
    public class NavigationPages
    {
        public static string MapPage = nameof(MapPage);
        public static string MapPlacementPage = nameof(MapPlacementPage);
        public static string ImportedObjectsListPage = nameof(ImportedObjectsListPage);
        public static string ObservationsListPage = nameof(ObservationsListPage);
        public static string ImportObjectsPage = nameof(ImportObjectsPage);
        public static string UserGuidePage = nameof(UserGuidePage);
        /// <summary>
        /// ApplicationManager navigates to this one as the absolute route "//RegisterPage" when no
        /// user is authenticated.
        /// </summary>
        public static string RegisterPage = nameof(RegisterPage);
        public static string UnitAdminPage = nameof(UnitAdminPage);
        public static string ContactPage = nameof(ContactPage);
    }
}

/*
 * A list of map material menu items that also carries a group Name.
 */
using System.Collections.Generic;

namespace LanraVel.Client.Common.Views.Map
{
    public class MapMaterialMenuGroup : List<MapMaterialMenuItem>
    {
        public string Name
        {
            get;
            set;
        }

        public MapMaterialMenuGroup() : base()
        {
        }
    }
}

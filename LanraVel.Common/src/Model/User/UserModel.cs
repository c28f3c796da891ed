/*
 * Describes a user: contact details, admin flag, mandants, group names and map label mode. Lists
 * start empty rather than null, IsBlocked defaults to true and MapLabelMode to NameAndNr.
 */
using System;
using System.Collections.Generic;
using LanraVel.Common.Framework.Model;
using Unit.Common.Model.Map.MapObjects;

namespace LanraVel.Common.Model.User
{
	public class UserModel : BaseModel
	{
		public string Mail { get; set; }

		public string Name { get; set; }

		public string Phone { get; set; }

		public bool IsAdmin { get; set; }

		[Obsolete("v2.15.1")]
		public bool IsBlocked { get; set; } = true;

		public bool? IsUnlinkDeviceVisible { get; set; }

        public List<MandantModel> Mandants { get; set; } = new List<MandantModel>();

		public List<string> UserGroups { get; set; } = new List<string>();

		public MapLabelMode MapLabelMode { get; set; } = MapLabelMode.NameAndNr;
    }
}

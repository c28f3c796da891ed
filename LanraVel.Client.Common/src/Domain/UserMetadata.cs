/*
 * Stores the last server sync time and the role-related object ids, which start as an empty list.
 */
using System;
using System.Collections.Generic;

namespace LanraVel.Client.Common.Domain
{
    public class UserMetadata
    {
        public DateTimeOffset LastServerSyncDate { get; set; }
        public List<Guid> RoleRelatedObjectIds { get; set; } = new List<Guid>();
    }
}

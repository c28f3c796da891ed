/*
 * Carries a user id for an update, with device and Fda id lists that start empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace LanraVel.Common.Model.FormData.Metadata
{
    public class UserDataUpdateMetadata
    {
        public Guid UserId { get; set; }
        public List<Guid> UserDevices { get; set; } = new List<Guid>();
        public List<Guid> FdaIds { get; set; } = new List<Guid>();

        public UserDataUpdateMetadata(Guid userId)
        {
            UserId = userId;
        }
    }
}

/*
 * Client callbacks reporting that the device registration changed, or that form data entries were
 * updated or deleted, by id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LanraVel.Common.Messaging
{
    public interface IMobileHubClient
    {
        Task DeviceRegistrationUpdated();
        Task FormDataUpdated(List<Guid> formDataIds);
        Task FormDataDeleted(List<Guid> fdaIds);
    }
}

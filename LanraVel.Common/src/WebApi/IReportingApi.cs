using System;
using System.Threading.Tasks;
using Refit;

namespace LanraVel.Common.WebApi
{
    /// <summary>
    /// Asks the server to build a report of a record tree with one of its form's report variants.
    /// </summary>
    public interface IReportingApi
    {
        [Post("/Reporting/GenerateReport")]
        Task GenerateReport(Guid rootId, Guid variantId, string lang);
    }
}

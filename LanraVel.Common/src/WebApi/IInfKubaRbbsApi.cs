using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Refit;

namespace LanraVel.Common.WebApi
{
    /// <summary>
    /// Axis (linear referencing) service. Coordinates are LV95 metres.
    /// </summary>
    public interface IInfKubaRbbsApi
    {
        /// <summary>
        /// Locates the point on the axis; null when no reference point is found.
        /// </summary>
        [Get("/InfKubaRbbs/TransformXyToLinearPoint")]
        Task<LinearPoint> TransformXyToLinearPointAsync(double x, double y, Guid axisId);

        [Get("/InfKubaRbbs/GetAllAxisInBoundingBox")]
        Task<ObservableCollection<Axis>> GetAllAxisInBoundingBox(double minX, double minY, double maxX, double maxY);
    }
}

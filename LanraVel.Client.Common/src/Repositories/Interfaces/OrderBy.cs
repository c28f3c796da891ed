/*
 * Sort keys for summary queries; CentricDistance is an alias for Distance.
 */
namespace LanraVel.Client.Common.Repositories.Interfaces
{
    public enum OrderBy
    {
        None,
        Distance,
        Number,
        CreateDate,
        Title,
        /// <summary>
        /// Shares the value of Distance (1), so the two names compare equal.
        /// </summary>
        CentricDistance = Distance
    }
}

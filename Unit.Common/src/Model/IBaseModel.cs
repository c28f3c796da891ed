using System;

namespace Unit.Common.Model
{
    /// <summary>
    /// A stored model, identified by its Id.
    /// </summary>
    public interface IBaseModel
    {
        Guid Id { get; set; }
    }
}

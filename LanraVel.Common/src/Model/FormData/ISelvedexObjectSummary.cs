/*
 * Summary of a form object that is also a map shape, linked to its form definition and optional
 * parent, with sync and new-object flags.
 */
using System;
using Unit.Common.Model;
using Unit.Common.Model.Map.MapElements;

namespace LanraVel.Common.Model.FormData
{
    public interface ISelvedexObjectSummary : IMapShape, IBaseModel
    {
        Guid FormDefinitionId { get; set; }
        bool ToSync { get; set; }
        
        Guid? ParentId { get; set; }
        string DefaultPhotoMiniature { get; }
        string DefaultPhotoMiniatureFullPath { get; }
        bool IsNew { get; set; }
    }
}

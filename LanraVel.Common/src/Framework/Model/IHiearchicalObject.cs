/*
 * Contract for tree nodes: an id, a nullable parent id, a level and a chaining flag, and in the
 * generic form a typed parent and children.
 */
using System;
using System.Collections.Generic;

namespace LanraVel.Common.Framework.Model
{
    public interface IHiearchicalObject
    {
        Boolean IsHiearchyChained { get; set; }
        Guid Id { get; set; }
        Int32 Level { get; set; }
        Guid? ParentId { get; set; }
    }

    public interface IHiearchicalObject<T> : IHiearchicalObject
    {
        List<T> Children { get; set; }
        T Parent { get; set; }
    }
}

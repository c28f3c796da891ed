/*
 * Base model giving each instance a fresh Guid, plus creation and change timestamps that default
 * to now.
 */
using System;
using Unit.Common.Model;
using Unit.Common.Tools;

namespace LanraVel.Common.Framework.Model
{
    public abstract class BaseModel : IBaseModel
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        private DateTimeOffset _changeDateOffset = DateTimeOffset.Now.TruncateMicroseconds();
        private DateTimeOffset _createDateOffset = DateTimeOffset.Now.TruncateMicroseconds();
        public DateTimeOffset ChangeDateOffset
        {
            get => _changeDateOffset;
            // Every assigned value passes through TruncateMicroseconds, as the initial values do,
            // so stored and assigned timestamps share one precision.
            set => _changeDateOffset = value.TruncateMicroseconds();
        }
        public DateTimeOffset CreateDateOffset
        {
            get => _createDateOffset;
            set => _createDateOffset = value.TruncateMicroseconds();
        }
    }
}

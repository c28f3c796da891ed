/*
 * Holds one reference point as a change-notifying model: optional planar coordinates, an external
 * id, a number, three metre values, a distance and an axis id. Every value except
 * ObservationFieldId is written through the base Set. Clear empties most values and stamps
 * ChangeDateOffset with the current time. Merge compares that stamp with a newer copy's stamp and
 * takes over the newer copy's values. GetGeolocatedAxisId reads the axis from the owning form
 * object, so Field must be attached before it is called. Field and EnablePropertyChanged are left
 * out of JSON by both Newtonsoft.Json and System.Text.Json.
 */
using Newtonsoft.Json;
using LanraVel.Common.Framework.Model;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormData;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using Unit.Common.Model.Map.Shapes;
using Unit.Common.Tools;

namespace LanraVel.Common.Model.FormData
{
    public class BezugspunktModel : NotifyPropertyChangedBaseModel
    {
        #region Properties

        /// <summary>
        /// Plain auto property: it does not go through Set, unlike the values below.
        /// </summary>
        public Guid ObservationFieldId { get; set; }

        /// <summary>
        /// Link back to the owning form field; it is never serialized, so it has to be reattached
        /// after loading. GetGeolocatedAxisId reads Field.SelvedexObject.Fields without any null
        /// checks.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public SelvedexObjectFieldModel Field { get; set; }


        private double? _coordinateX;
        public double? CoordinateX
        {
            get => _coordinateX;
            set => Set(ref _coordinateX, value);
        }

        private double? _coordinateY;
        public double? CoordinateY
        {
            get => _coordinateY;
            set => Set(ref _coordinateY, value);
        }

        private Guid? _externId;
        public Guid? ExternId
        {
            get => _externId;
            set => Set(ref _externId, value);
        }

        private string _nummer;
        public string Nummer
        {
            get => _nummer;
            set => Set(ref _nummer, value);
        }

        private decimal? _meterU;
        public decimal? MeterU
        {
            get => _meterU;
            set => Set(ref _meterU, value);
        }

        private decimal? _meterV;
        public decimal? MeterV
        {
            get => _meterV;
            set => Set(ref _meterV, value);
        }

        private decimal? _meterW;
        public decimal? MeterW
        {
            get => _meterW;
            set => Set(ref _meterW, value);
        }

        private decimal? _distanz;
        public decimal? Distanz
        {
            get => _distanz;
            set => Set(ref _distanz, value);
        }

        private Guid? _axisId;
        public Guid? AxisId
        {
            get => _axisId;
            set => Set(ref _axisId, value);
        }


        #endregion

        #region Methods

        /// <summary>
        /// Finds the first field on the owning object whose definition type is Axis and returns the
        /// ValueExternalItemId of that field's first value. The result is null when there is no
        /// axis field or the axis field has no values, because FirstOrDefault on a Guid? sequence
        /// yields null.
        /// </summary>
        public Guid? GetGeolocatedAxisId()
        {
            var axisField = Field.SelvedexObject.Fields.FirstOrDefault(f => f.FormFieldDefinition.FieldType == FormFieldType.Axis);

            if (axisField == null)
            {
                return null;
            }

            return axisField.Values.Select(v => v.ValueExternalItemId).FirstOrDefault();
        }

        public void Clear()
        {
            this.CoordinateX = null;
            this.CoordinateY = null;
            this.ExternId = null;
            this.Nummer = null;
            this.MeterU = null;
            this.MeterV = null;
            this.MeterW = null;
            this.AxisId = null;

            // The new change stamp marks this local clear as later than any version stamped before
            // it. A later Merge with such an older copy therefore keeps the cleared state.
            this.ChangeDateOffset = DateTimeOffset.Now.TruncateMicroseconds();
        }

        /// <summary>
        /// Both coordinates must be present. With X = 2600000 and Y = null the result is null, not
        /// a point with a zero coordinate.
        /// </summary>
        public UnitPoint GetCoordinates()
        {
            if (CoordinateY == null || CoordinateX == null)
            {
                return null;
            }

            return new UnitPoint((double)CoordinateX, (double)CoordinateY);
        }

        #region Migration/Update

        /// <summary>
        /// Last writer wins. If this copy's ChangeDateOffset is equal to or later than the incoming
        /// one, nothing changes, so a tie keeps the current values. With this copy at 10:00 and
        /// newVersion at 10:05, every listed value is copied across.
        /// </summary>
        public void Merge(BezugspunktModel newVersion)
        {
            if (this.ChangeDateOffset >= newVersion.ChangeDateOffset)
            {
                return;
            }

            using (new PropertyChangedLocker(this, true))
            {
                this.CoordinateX = newVersion.CoordinateX;
                this.CoordinateY = newVersion.CoordinateY;
                this.ExternId = newVersion.ExternId;
                this.Nummer = newVersion.Nummer;
                this.MeterU = newVersion.MeterU;
                this.MeterV = newVersion.MeterV;
                this.MeterW = newVersion.MeterW;
                this.AxisId = newVersion.AxisId;
                this.ChangeDateOffset = newVersion.ChangeDateOffset;
                this.CreateDateOffset = newVersion.CreateDateOffset;
                // HasChanged is reset after all the setters above have run. Any flag those
                // assignments set is cleared, so the merged values do not show as local edits.
                this.HasChanged = false;
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// The overload without a flag forwards with trackChanges set to true.
        /// </summary>
        public override void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.NotifyPropertyChanged(true, propertyName);
        }

        public override void NotifyPropertyChanged(bool trackChanges, [CallerMemberName] string propertyName = null)
        {
            base.NotifyPropertyChanged(trackChanges, propertyName);
        }

        [Newtonsoft.Json.JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public override bool EnablePropertyChanged { get; set; }
    }
}

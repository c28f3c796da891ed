/*
 * Turns a measurement state into which measurement toolbar buttons are visible and which geometry
 * type is highlighted, building a new model on every call.
 */
using LanraVel.Common.Model.Enums.Map;

namespace LanraVel.Client.Common.Models.Map.Measurement
{
    public class MeasurementMenuModel
    {
        public bool IsCloseBtnVisible { get; set; }
        public bool IsAddBtnVisible { get; set; }
        public bool IsUndoBtnVisible { get; set; }
        public bool IsValidElBtnVisible { get; set; }
        public bool IsResetBtnVisible { get; set; }
        /// <summary>
        /// GetMenuModel sets at most one of these two selection flags.
        /// </summary>
        public bool IsPolygonBtnSelected { get; set; }
        public bool IsPolylineBtnSelected { get; set; }

        /// <summary>
        /// Before the first point only Reset and Close are shown; once started, Add and Undo
        /// appear. The started polyline keeps Reset, while the started polygon drops Reset and
        /// shows ValidEl instead. Any other state yields a model with every flag false.
        /// </summary>
        public static MeasurementMenuModel GetMenuModel(WktMeasureState menuToDisplay)
        {
            return menuToDisplay switch
            {
                WktMeasureState.MeasurePolyline => new MeasurementMenuModel
                {
                    IsPolylineBtnSelected = true,
                    IsResetBtnVisible = true,
                    IsCloseBtnVisible = true
                },
                WktMeasureState.MeasurePolylineStarted => new MeasurementMenuModel
                {
                    IsAddBtnVisible = true,
                    IsUndoBtnVisible = true,
                    IsCloseBtnVisible = true,
                    IsResetBtnVisible = true,
                    IsPolylineBtnSelected = true
                },
                WktMeasureState.MeasurePolygon => new MeasurementMenuModel
                {
                    IsPolygonBtnSelected = true,
                    IsResetBtnVisible = true,
                    IsCloseBtnVisible = true
                },
                WktMeasureState.MeasurePolygonStarted => new MeasurementMenuModel
                {
                    IsAddBtnVisible = true,
                    IsUndoBtnVisible = true,
                    IsValidElBtnVisible = true,
                    IsCloseBtnVisible = true,
                    IsPolygonBtnSelected = true
                },
                _ => new MeasurementMenuModel()
            };
        }
    }
}

/*
 * Maps each geometry editing state to the toolbar buttons that are shown and the geometry type
 * that is highlighted. GetMenuModel builds a fresh model on each call, so a caller can change it
 * without affecting other states, and any flag a branch does not set stays false.
 */
using LanraVel.Common.Model.Enums.Map;

namespace LanraVel.Client.Common.Models.Map.WktEdition
{
    public class WktEditionMenuModel
    {
        /// <summary>
        /// Shown in every listed state; only the fallback model hides it.
        /// </summary>
        public bool IsBackBtnVisible { get; set; }
        /// <summary>
        /// Shown only while editing an existing polyline.
        /// </summary>
        public bool IsExtendPolylineBtnVisible { get; set; }
        /// <summary>
        /// Add and Undo appear together only in FreeAddPolylineStarted, FreeExtendPolyline and
        /// FreeAddPolygonStarted, the states where points are being placed one by one.
        /// </summary>
        public bool IsAddBtnVisible { get; set; }
        public bool IsUndoBtnVisible { get; set; }
        /// <summary>
        /// Edit and Delete appear together, only in EditPoint, EditPolyline and EditPolygon.
        /// </summary>
        public bool IsEditElBtnVisible { get; set; }
        public bool IsSplitSegmentBtnVisible { get; set; }
        public bool IsDeleteElBtnVisible { get; set; }
        /// <summary>
        /// ValidEl is shown in the seven Free states, while ValidBtn below is shown only in
        /// AddPoint, AddPolyline and AddPolygon; no listed state shows both.
        /// </summary>
        public bool IsValidElBtnVisible { get; set; }
        public bool IsValidBtnVisible { get; set; }
        /// <summary>
        /// Each listed state sets exactly one of these three flags, so the toolbar always marks a
        /// single geometry type. SplitSegment selects polyline and SplitSegmentPolygon selects
        /// polygon.
        /// </summary>
        public bool IsPinBtnSelected { get; set; }
        public bool IsPolygonBtnSelected { get; set; }
        public bool IsPolylineBtnSelected { get; set; }

        /// <summary>
        /// FreeAddPoint and FreeAddPointChangeState produce identical menus.
        /// </summary>
        public static WktEditionMenuModel GetMenuModel(WktEditorState menuToDisplay)
        {
            // Any state not listed falls to a model with every button hidden and none selected,
            // including Back.
            return menuToDisplay switch
            {
                WktEditorState.AddPoint => new WktEditionMenuModel
                {
                    IsValidBtnVisible = true,
                    IsBackBtnVisible = true,
                    IsPinBtnSelected = true
                },
                WktEditorState.EditPoint => new WktEditionMenuModel
                {
                    IsBackBtnVisible = true,
                    IsDeleteElBtnVisible = true,
                    IsEditElBtnVisible = true,
                    IsPinBtnSelected = true
                },
                WktEditorState.FreeAddPoint => new WktEditionMenuModel
                {
                    IsValidElBtnVisible = true,
                    IsBackBtnVisible = true,
                    IsPinBtnSelected = true
                },
                WktEditorState.FreeAddPointChangeState => new WktEditionMenuModel
                {
                    IsValidElBtnVisible = true,
                    IsBackBtnVisible = true,
                    IsPinBtnSelected = true
                },
                WktEditorState.AddPolyline => new WktEditionMenuModel
                {
                    IsValidBtnVisible = true,
                    IsBackBtnVisible = true,
                    IsPolylineBtnSelected = true
                },
                WktEditorState.EditPolyline => new WktEditionMenuModel
                {
                    IsBackBtnVisible = true,
                    IsDeleteElBtnVisible = true,
                    IsEditElBtnVisible = true,
                    IsExtendPolylineBtnVisible = true,
                    IsPolylineBtnSelected = true
                },
                WktEditorState.FreeAddPolyline => new WktEditionMenuModel
                {
                    IsBackBtnVisible = true,
                    IsValidElBtnVisible = true,
                    IsPolylineBtnSelected = true
                },
                WktEditorState.FreeAddPolylineStarted => new WktEditionMenuModel
                {
                    IsBackBtnVisible = true,
                    IsValidElBtnVisible = true,
                    IsAddBtnVisible = true,
                    IsUndoBtnVisible = true,
                    IsPolylineBtnSelected = true
                },
                WktEditorState.FreeExtendPolyline => new WktEditionMenuModel
                {
                    IsValidElBtnVisible = true,
                    IsAddBtnVisible = true,
                    IsUndoBtnVisible = true,
                    IsBackBtnVisible = true,
                    IsPolylineBtnSelected = true
                },
                WktEditorState.SplitSegment => new WktEditionMenuModel
                {
                    IsBackBtnVisible = true,
                    IsSplitSegmentBtnVisible = true,
                    IsPolylineBtnSelected = true
                },
                WktEditorState.AddPolygon => new WktEditionMenuModel
                {
                    IsValidBtnVisible = true,
                    IsBackBtnVisible = true,
                    IsPolygonBtnSelected = true
                },
                WktEditorState.EditPolygon => new WktEditionMenuModel
                {
                    IsDeleteElBtnVisible = true,
                    IsBackBtnVisible = true,
                    IsEditElBtnVisible = true,
                    IsPolygonBtnSelected = true
                },
                WktEditorState.FreeAddPolygon => new WktEditionMenuModel
                {
                    IsBackBtnVisible = true,
                    IsValidElBtnVisible = true,
                    IsPolygonBtnSelected = true
                },
                WktEditorState.FreeAddPolygonStarted => new WktEditionMenuModel
                {
                    IsAddBtnVisible = true,
                    IsUndoBtnVisible = true,
                    IsValidElBtnVisible = true,
                    IsBackBtnVisible = true,
                    IsPolygonBtnSelected = true
                },
                WktEditorState.SplitSegmentPolygon => new WktEditionMenuModel
                {
                    IsBackBtnVisible = true,
                    IsSplitSegmentBtnVisible = true,
                    IsPolygonBtnSelected = true
                },
                _ => new WktEditionMenuModel()
            };
        }
    }
}

using System;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition.Layout;

namespace LanraVel.Client.Common.Views.Form.FormFields.Interfaces
{
    /// <summary>
    /// A field view of a form tab, placed in the tab grid from its FieldLayout.
    /// </summary>
    public interface IFormFieldControl : IDisposable
    {
        Guid TabId { get; set; }
        SelvedexObjectFieldModel Source { get; set; }
        LayoutFieldModel FieldLayout { get; set; }

        void OnAppearing();
        void OnDisappearing();
    }
}

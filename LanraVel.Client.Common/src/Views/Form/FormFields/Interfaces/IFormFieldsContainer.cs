using System.Collections.Generic;

namespace LanraVel.Client.Common.Views.Form.FormFields.Interfaces
{
    /// <summary>
    /// A field view that holds other field views (groups, expanders, dynamic sections).
    /// </summary>
    public interface IFormFieldsContainer : IFormFieldControl
    {
        void AddControls(List<IFormFieldControl> children);
        List<IFormFieldControl> GetAllFields();
    }
}

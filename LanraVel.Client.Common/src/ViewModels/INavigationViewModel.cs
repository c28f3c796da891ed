/*
 * Marks view models that have a single parameterless LoadViewModel method.
 */
namespace LanraVel.Client.Common.ViewModels
{
    public interface INavigationViewModel
    {
        void LoadViewModel();
    }
}

namespace LanraVel.Client.Common.Views
{
    /// <summary>
    /// A page of the app shell.
    /// </summary>
    public interface ISelvedexPage
    {
    }

    /// <summary>
    /// A page of the app shell with its view model.
    /// </summary>
    public interface ISelvedexPage<out TViewModel> : ISelvedexPage
    {
        TViewModel ViewModel { get; }
    }
}

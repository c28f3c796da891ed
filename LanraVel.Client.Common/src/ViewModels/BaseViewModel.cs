/*
 * Shared base for the app's view models: gives each instance an id, exposes the current device,
 * user and language from UserManager, and wraps task running and error reporting through
 * TaskHelper and the error message helper.
 */
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Tools.Helpers;
using static LanraVel.Client.Common.Tools.Messages.Message;
using static LanraVel.Client.Common.Tools.Messages.MessageHelper;
using LanraVel.Common.Model.User;
using System;

namespace LanraVel.Client.Common.ViewModels;

public abstract class BaseViewModel : ViewModelBase
{
    protected Guid InstanceId { get; } = Guid.NewGuid(); 
    
    // Application info
        
    public DeviceModel MyDevice => UserManager.Instance.MyDevice;
    public UserModel MyUser => UserManager.Instance.MyUser;
    
    /// <summary>
    /// Reads MyDevice directly, so it needs UserManager to have a device loaded.
    /// </summary>
    public string CodeLanguage => UserManager.Instance.MyDevice.TwoLettersLanguageCd;

    public async Task<ErrorMessage> RunSafe(Func<Task> funcTask, bool notifyOnError = true, bool notifyOnOffline = false) => 
        await TaskHelper.RunSafe(funcTask, notifyOnError);
    
    /// <summary>
    /// Forwards both notification flags to TaskHelper.RunSafeNet.
    /// </summary>
    public async Task<ErrorMessage> RunSafeNet(Func<Task> funcTask, bool notifyOnError = true, bool notifyOnOffline = false) => 
        await TaskHelper.RunSafeNet(funcTask, notifyOnError, notifyOnOffline);
    
    public void NotifyException(string title, string message) => 
        ErrorMessageHelper.Send(new ErrorMessage(title, message));
    public void NotifyException(Exception exception) => 
        ErrorMessageHelper.Send(new ErrorMessage(exception));
}

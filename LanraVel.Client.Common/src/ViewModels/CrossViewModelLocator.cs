/*
 * Registers services and view models in the SimpleIoc container and exposes each view model as a
 * property that resolves from SimpleIoc.Default on every read. InitAsync fixes the order:
 * AppShellViewModel is registered, the platform hook runs, shared services and view models are
 * registered, and then ApplicationViewModel's startup sequence is awaited. A subclass adds
 * platform registrations by overriding InitPlatformSpecific. Instance is a settable static and has
 * to be assigned before other code reads the view models through it.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using LanraVel.Client.Common.Repositories.Interfaces;
using static LanraVel.Client.Common.Repositories.SelvedexObjectsRepostitories;
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.Services.Interfaces;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.Tools.Messages;
using LanraVel.Common.Framework.Manager;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Client.Common.ViewModels.List;
using LanraVel.Client.Common.ViewModels.Map;
using LanraVel.Client.Common.ViewModels.Map.Placement;
using LanraVel.Client.Common.ViewModels.Menu;
using LanraVel.Client.Common.ViewModels.About;
using LanraVel.Client.Common.ViewModels.UserProfil;

namespace LanraVel.Client.Common.ViewModels;

public class CrossViewModelLocator : ISingletonManageable
{
    public static CrossViewModelLocator Instance { get; set; }

    /// <summary>
    /// Each property resolves from the container on each access, so it only works after the
    /// matching type has been registered in InitializeViewModels.
    /// </summary>
    public ApplicationViewModel ApplicationViewModel => SimpleIoc.Default.GetInstance<ApplicationViewModel>();

    public AppShellViewModel AppShellViewModel => SimpleIoc.Default.GetInstance<AppShellViewModel>();
    
    public MapViewModel MapViewModel => SimpleIoc.Default.GetInstance<MapViewModel>();
    public MapPlacementViewModel MapPlacementViewModel => SimpleIoc.Default.GetInstance<MapPlacementViewModel>();
    public MapCreationWizardViewModel MapCreationWizardViewModel => SimpleIoc.Default.GetInstance<MapCreationWizardViewModel>();

    public CreateFormListViewModel CreateFormListViewModel => SimpleIoc.Default.GetInstance<CreateFormListViewModel>();

    public UserGuideViewModel UserGuideViewModel => SimpleIoc.Default.GetInstance<UserGuideViewModel>();
   
    public LegalInfoViewModel LegalInfoViewModel => SimpleIoc.Default.GetInstance<LegalInfoViewModel>();
    public VoiceRecorderViewModel VoiceRecorderViewModel => SimpleIoc.Default.GetInstance<VoiceRecorderViewModel>();
    public SettingsViewModel SettingsViewModel => SimpleIoc.Default.GetInstance<SettingsViewModel>();
    public ImportObjectsViewModel ImportObjectsViewModel => SimpleIoc.Default.GetInstance<ImportObjectsViewModel>();
    public OfflineMapsViewModel OfflineMapsViewModel => SimpleIoc.Default.GetInstance<OfflineMapsViewModel>();
    
    public ObservationListViewModel ObservationListViewModel => SimpleIoc.Default.GetInstance<ObservationListViewModel>();
    public ImportedObjectListViewModel ImportedObjectListViewModel => SimpleIoc.Default.GetInstance<ImportedObjectListViewModel>();
    public ParentSelectionViewModel ParentSelectionViewModel => SimpleIoc.Default.GetInstance<ParentSelectionViewModel>();

    public RegisterViewModel RegisterViewModel => SimpleIoc.Default.GetInstance<RegisterViewModel>();
    public UnitAdminViewModel UnitAdminViewModel => SimpleIoc.Default.GetInstance<UnitAdminViewModel>();

    /// <summary>
    /// Async void, so callers cannot await the startup that follows; the registrations finish
    /// synchronously before InitViewModel is first awaited.
    /// </summary>
    public async void InitAsync()
    {
        IoCHelper.Instance.Register<AppShellViewModel>(true);

        InitPlatformSpecific();

        InitCross();
                  
        // ApplicationViewModel's constructor takes an IFileAccessService and an IDatabaseService,
        // so both must be resolvable by this point.
        await ApplicationViewModel.InitViewModel();
    }

    /// <summary>
    /// Empty hook that runs after AppShellViewModel is registered and before the shared
    /// registrations.
    /// </summary>
    protected virtual void InitPlatformSpecific()
    {
    }

    private void InitCross()
    {
        // In design mode the services are not registered, but the view models still are.
        if(!ViewModelBase.IsInDesignModeStatic)
        {
            IoCHelper.Instance.Register<ISelvedexObjectSummaryRepository, SelvedexObjectSummaryRepository>(false);
            IoCHelper.Instance.Register<IFileAccessService, FileAccessService>(false);
            IoCHelper.Instance.Register<IDynamicListService, DynamicListService>(false);
            IoCHelper.Instance.Register<IGoogleService, GoogleService>(false);
        }

        InitializeViewModels();
    }

    private void InitializeViewModels()
    {
        // AppShellViewModel, MapPlacementViewModel and WktEditorViewModel are registered with
        // true; the rest pass false.
        IoCHelper.Instance.Register<ApplicationViewModel>(false);
        IoCHelper.Instance.Register<CreateFormListViewModel>(false);
        IoCHelper.Instance.Register<RegisterViewModel>(false);
        IoCHelper.Instance.Register<UserGuideViewModel>(false);
        IoCHelper.Instance.Register<LegalInfoViewModel>(false);
        IoCHelper.Instance.Register<MapViewModel>(false);
        IoCHelper.Instance.Register<MapPlacementViewModel>(true);
        IoCHelper.Instance.Register<WktEditorViewModel>(true);
        IoCHelper.Instance.Register<VoiceRecorderViewModel>(false);
        IoCHelper.Instance.Register<SettingsViewModel>(false);
        IoCHelper.Instance.Register<ImportObjectsViewModel>(false);
        IoCHelper.Instance.Register<OfflineMapsViewModel>(false);
        IoCHelper.Instance.Register<FormViewModel>(false);

        IoCHelper.Instance.Register<ObservationListViewModel>(false);
        IoCHelper.Instance.Register<ImportedObjectListViewModel>(false);
        IoCHelper.Instance.Register<ParentSelectionViewModel>(false);
        IoCHelper.Instance.Register<UnitAdminViewModel>(false);

        IoCHelper.Instance.Register<WktMeasureViewModel>(false);

        IoCHelper.Instance.Register<MapCreationWizardViewModel>(false);
    }
}

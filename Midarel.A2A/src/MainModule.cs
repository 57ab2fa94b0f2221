namespace Midarel.A2A
{
    using Microsoft.Practices.Prism.Modularity;
    using Microsoft.Practices.Prism.Regions;
    using CommonServiceLocator;
    using Unity;
    using Unity.Lifetime;

    using Midarel.A2A.Models;
    using Midarel.A2A.Views;

    /// <summary>
    /// This is the main module of the A2A application
    /// </summary>
    public class MainModule : IModule
    {
        #region Members

        /// <summary>
        /// The region manager, used for loading the views into the shell
        /// </summary>
        private readonly IRegionManager regionManager;

        /// <summary>
        /// The container
        /// </summary>
        private readonly IUnityContainer container;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MainModule"/> class.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="regionManager">The region manager.</param>
        public MainModule(IUnityContainer container, IRegionManager regionManager)
        {
            // Both dependencies are stored as given; Initialize uses them later, so construction
            // does no registration or navigation.
            this.container = container;
            this.regionManager = regionManager;
        }

        #endregion

        #region IModule Implementation

        /// <summary>
        /// Initializes the main module and the main module views.
        /// </summary>
        public void Initialize()
        {
            // models needed by various views and viewmodels
            this.container.RegisterType<ISelectionSettings, SelectionSettings>(new ContainerControlledLifetimeManager());
            // Both models use ContainerControlledLifetimeManager, so every resolve returns one
            // shared instance; the converters and view models rely on seeing the same user setting
            // and selection settings.
            this.container.RegisterType<IUserSetting, UserSetting>(new ContainerControlledLifetimeManager());

            // Views are registered by name.
            this.container.RegisterType<object, MainMenuBarView>("MainMenuBarView");
            // Views are registered under object with a name so Prism navigation can resolve them
            // by the string passed to RequestNavigate; the name must match the navigation target
            // exactly.
            this.container.RegisterType<object, MainToolBarView>("MainToolBarView");
            this.container.RegisterType<object, ContentsView>("ContentsView");
            this.container.RegisterType<object, SelectionView>("SelectionView");
            this.container.RegisterType<object, PsychrometricChartView>("PsychrometricChartView");
            this.container.RegisterType<object, OptionView>("OptionView");
            this.container.RegisterType<object, CalculationSettingView>("CalculationSettingView");
            this.container.RegisterType<object, OutputView>("OutputView");
            this.container.RegisterType<object, ReportView>("ReportView");

            // Request navigation to the initial views on the dynamic regions
            this.regionManager.RequestNavigate("HeaderRegion", "MainMenuBarView");
            // Two views are navigated into HeaderRegion; the menu bar request is issued first,
            // then the toolbar.
            this.regionManager.RequestNavigate("HeaderRegion", "MainToolBarView");
            this.regionManager.RequestNavigate("ContentsRegion", "ContentsView");
            // SelectionView is navigated into TabRegion directly, while the chart and options tabs
            // below are added through view registration instead.
            this.regionManager.RequestNavigate("TabRegion", "SelectionView");

            // Register the Tabs for the tab view.
            // The 'RegionViewRegistry' keeps a record of the registration, 
            // so that when the TabRegion is created,
            // it can get the list of views and wrap those
            // views in a contentcontrol when they are activated.
            this.regionManager.RegisterViewWithRegion("TabRegion", () => { return this.container.Resolve<PsychrometricChartView>(); });
            // The lambdas defer resolving the views until the region is created, so these views
            // are built only when TabRegion exists.
            this.regionManager.RegisterViewWithRegion("TabRegion", () => { return this.container.Resolve<OptionView>(); });

            // Selection settings can be loaded during the initialization of the main model.
            IUnityContainer locator = ServiceLocator.Current.GetInstance<IUnityContainer>();
            ISelectionSettings settings = locator.Resolve(typeof(ISelectionSettings)) as ISelectionSettings;

            // Settings are loaded only after every registration and navigation request above, so
            // the shared settings instance exists before UpdateSettings runs on it.
            settings.UpdateSettings();
        }

        #endregion
    }
}

/*
 * Starts the desktop app as a single instance, then builds and runs a generic host that supplies
 * every service, view model and the shell window through dependency injection. OnStartup does this
 * in order: the single-instance check, logging, global exception handlers, layered configuration,
 * service registration, host start, showing the shell, initializing its view model, and an
 * optional UI capture run. The _host and _singleInstanceMutex fields carry state from OnStartup to
 * OnExit, which stops the host, releases the mutex and flushes the log.
 */
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Logging;
using IxriZo.Desktop.Configuration;
using IxriZo.Desktop.Licensing;
using IxriZo.Desktop.Services;
using IxriZo.Desktop.Services.Interfaces;
using IxriZo.Desktop.ViewModels;
using IxriZo.Desktop.ViewModels.Shared;
using IxriZo.Desktop.Views;
using Serilog;
using IxriZo.ScanEngine;

namespace IxriZo.Desktop;

public partial class App : Application
{
    /// <summary>
    /// Stays null when startup ends at the single-instance check, so OnExit has to test it before
    /// stopping the host.
    /// </summary>
    private IHost? _host;

    /// <summary>
    /// The name is the same in every process, so any process after the first gets createdNew false
    /// when it opens it.
    /// </summary>
    private const string SingleInstanceMutexName = @"IxriZoDesktopAppMutex";

    /// <summary>
    /// Non-null only after this process has created and owns the mutex; OnExit releases it in that
    /// case.
    /// </summary>
    private Mutex? _singleInstanceMutex;

    /// <summary>
    /// WPF calls this async void override without awaiting it, so the code after each await resumes
    /// later on the UI thread. An exception thrown after the handlers are registered reaches the
    /// dispatcher handler.
    /// </summary>
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Normally only one instance runs. UI design capture (WISEWIZARD_CAPTURE_UI) skips this so
        // the CLI can launch ShellWindow without mutex contention before screenshots are taken.
        var captureDir = Environment.GetEnvironmentVariable("WISEWIZARD_CAPTURE_UI");
        var captureDesign =
            !string.IsNullOrWhiteSpace(captureDir);

        // Starts as true so capture mode, which never creates the mutex, still passes the check
        // below.
        var createdFirstInstance = true;
        _singleInstanceMutex = null;
        if (!captureDesign)
            _singleInstanceMutex = new Mutex(
                initiallyOwned: true,
                name: SingleInstanceMutexName,
                createdNew: out createdFirstInstance);

        // Another process owns the mutex here. The handle is disposed and the field set to null so
        // OnExit never calls ReleaseMutex on a mutex this process does not own. Returning before
        // Build leaves _host null.
        if (!createdFirstInstance)
        {
            MessageBox.Show(
                "Wise Cleaner is already running. Check your taskbar for the open window.",
                "Wise Cleaner",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
            _singleInstanceMutex?.Dispose();
            _singleInstanceMutex = null;
            Shutdown();
            return;
        }

        // Logs go under the per-user local application data folder in a "logs" subfolder, not next
        // to the executable.
        var logDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Wise Cleaner",
            "logs");

        // Logs Information and above to the console and to a daily rolling file, where the date
        // goes between "desktop-" and ".log". Fourteen files are kept, and each file is capped at
        // 1024 × 1024 × 1024 = 1,073,741,824 bytes.
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Information()
            .Enrich.FromLogContext()
            .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
            .WriteTo.File(
                Path.Combine(logDir, "desktop-.log"),
                rollingInterval: RollingInterval.Day,
                retainedFileCountLimit: 14,
                fileSizeLimitBytes: 1024L * 1024L * 1024L,
                outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}")
            .CreateLogger();

        // Registered before the host is built, so failures during registration or during the
        // awaited startup steps are logged and reported.
        ConfigureGlobalExceptionHandling();

        var builder = Host.CreateApplicationBuilder();

        // Files resolve from the executable's directory rather than the working directory, so
        // launching the app from elsewhere still finds them.
        builder.Configuration.SetBasePath(AppContext.BaseDirectory);
        // Sources are layered, and later ones override earlier keys. This base file is required,
        // so a missing appsettings.json fails startup.
        builder.Configuration.AddJsonFile("appsettings.json", optional: false, reloadOnChange: false);
        // For an environment named Production this loads appsettings.Production.json if it exists
        // and skips it otherwise.
        builder.Configuration.AddJsonFile(
            $"appsettings.{builder.Environment.EnvironmentName}.json",
            optional: true,
            reloadOnChange: false);
        // Added last so environment variables win; for example Api__BaseUrl overrides the
        // Api:BaseUrl key.
        builder.Configuration.AddEnvironmentVariables();

        builder.Services.Configure<ApiOptions>(builder.Configuration.GetSection("Api"));
        builder.Services.Configure<SupportOptions>(builder.Configuration.GetSection("Support"));

        // The lambda runs each time a typed ApiClient is created and reads the bound options. A
        // missing or relative BaseUrl makes new Uri throw when the client is resolved.
        builder.Services.AddHttpClient<IApiClient, ApiClient>((services, client) =>
        {
            var options = services.GetRequiredService<Microsoft.Extensions.Options.IOptions<ApiOptions>>().Value;
            client.BaseAddress = new Uri(options.BaseUrl);
        });

        // Registers the process-wide default messenger, so injected consumers and direct users of
        // WeakReferenceMessenger.Default share one channel. Its weak references do not keep
        // recipients alive.
        builder.Services.AddSingleton<IMessenger>(WeakReferenceMessenger.Default);
        builder.Services.AddSingleton<ISessionStore, SessionStore>();
        builder.Services.AddSingleton<IMachineIdentityService, MachineIdentityService>();
        builder.Services.AddSingleton<IAuthService, AuthService>();
        // LicenseState is registered by its concrete type as a singleton, so every consumer in
        // this host gets the same instance.
        builder.Services.AddSingleton<LicenseState>();
        builder.Services.AddSingleton<ILicenseService, LicenseService>();
        builder.Services.AddSingleton<LicensePromptCoordinator>();
        builder.Services.AddSingleton<ILicensePromptUi, LicensePromptDialogService>();
        builder.Services.AddSingleton<IUpdateService, UpdateService>();
        builder.Services.AddSingleton<ISystemMetricsService, SystemMetricsService>();
        builder.Services.AddSingleton<ITelemetryHub, TelemetryHub>();
        builder.Services.AddSingleton<IAdminPrivilegeService, AdminPrivilegeService>();
        builder.Services.AddSingleton<IProcessRunner, ProcessRunner>();
        builder.Services.AddSingleton<IBatteryInfoService, BatteryInfoService>();
        builder.Services.AddSingleton<IJunkCleanerService, JunkCleanerService>();
        builder.Services.AddSingleton<IDriverInventoryService, DriverInventoryService>();
        builder.Services.AddSingleton<ISecurityStatusService, SecurityStatusService>();
        builder.Services.AddSingleton<INetworkDiagnosticsService, NetworkDiagnosticsService>();
        builder.Services.AddSingleton<IInstalledAppsService, InstalledAppsService>();
        builder.Services.AddSingleton<IServicesInventoryService, ServicesInventoryService>();
        builder.Services.AddSingleton<IStartupManagerService, StartupManagerService>();
        builder.Services.AddSingleton<IPrivacyCleanupService, PrivacyCleanupService>();
        builder.Services.AddSingleton<IBrowserCleanupService, BrowserCleanupService>();
        builder.Services.AddSingleton<IDuplicateFinderService, DuplicateFinderService>();
        builder.Services.AddSingleton<IWindowsRepairService, WindowsRepairService>();
        builder.Services.AddSingleton<IAiDoctorService, AiDoctorService>();
        builder.Services.AddScanEngine();
        builder.Services.AddSingleton<IDigitalTwinService, DigitalTwinService>();
        builder.Services.AddSingleton<IPerformanceCenterService, PerformanceCenterService>();
        builder.Services.AddSingleton<IHealthTimelineService, HealthTimelineService>();
        builder.Services.AddSingleton<IReportService, ReportService>();
        builder.Services.AddSingleton<INavigationService, NavigationService>();

        // The shell view models are singletons that keep their state for the app's lifetime. Page
        // view models are transient, so each resolve builds a fresh instance.
        builder.Services.AddSingleton<AppShellViewModel>();

        builder.Services.AddTransient<LoginViewModel>();
        builder.Services.AddTransient<LicenseActivationViewModel>();
        builder.Services.AddSingleton<MainShellViewModel>();
        builder.Services.AddTransient<DashboardViewModel>();
        builder.Services.AddTransient<SettingsViewModel>();
        builder.Services.AddTransient<ContactSupportViewModel>();
        builder.Services.AddTransient<CleanupViewModel>();
        builder.Services.AddTransient<NotificationsViewModel>();
        builder.Services.AddTransient<StartupManagerViewModel>();
        builder.Services.AddTransient<StorageAnalysisViewModel>();
        builder.Services.AddTransient<OneClickRepairViewModel>();
        builder.Services.AddTransient<RegistryCleanerViewModel>();
        builder.Services.AddTransient<DriversManagerViewModel>();
        builder.Services.AddTransient<SmartScanViewModel>();
        builder.Services.AddTransient<PrivacyCleanupViewModel>();
        builder.Services.AddTransient<DuplicateFinderViewModel>();
        builder.Services.AddTransient<BrowserCleanupViewModel>();
        builder.Services.AddTransient<FileShredderViewModel>();
        builder.Services.AddTransient<ScheduledTasksViewModel>();
        builder.Services.AddTransient<InstalledAppsViewModel>();
        builder.Services.AddTransient<ToolsViewModel>();
        builder.Services.AddTransient<AiDoctorViewModel>();
        builder.Services.AddTransient<DigitalTwinViewModel>();
        builder.Services.AddTransient<PerformanceOverviewViewModel>();
        builder.Services.AddTransient<ProcessManagerViewModel>();
        builder.Services.AddTransient<PerformanceCenterViewModel>();
        builder.Services.AddTransient<HealthTimelineViewModel>();
        builder.Services.AddTransient<ReportsViewModel>();
        builder.Services.AddTransient<StorageCleanerViewModel>();
        builder.Services.AddTransient<SecurityChecksViewModel>();
        builder.Services.AddTransient<ServicesManagerViewModel>();
        builder.Services.AddTransient<SecurityCenterViewModel>();
        builder.Services.AddTransient<NetworkToolsViewModel>();
        builder.Services.AddTransient<MemoryMonitorViewModel>();
        builder.Services.AddTransient<MemoryMonitorProRequiredViewModel>();
        builder.Services.AddTransient<DriverHealthProRequiredViewModel>();
        builder.Services.AddTransient<RepairToolsProRequiredViewModel>();
        builder.Services.AddTransient<ReportsProRequiredViewModel>();

        // A singleton window, resolved on the UI thread in the startup continuation below.
        builder.Services.AddSingleton<ShellWindow>();

        // Routes Microsoft.Extensions.Logging loggers through the static Log.Logger configured
        // above.
        builder.Services.AddSerilog();

        _host = builder.Build();
        // StartAsync starts hosted services and returns without blocking, which leaves the WPF
        // message loop in control, unlike RunAsync.
        await _host.StartAsync();

        var shellWindow = _host.Services.GetRequiredService<ShellWindow>();
        var shellViewModel = _host.Services.GetRequiredService<AppShellViewModel>();
        // The DataContext is set before Show so bindings resolve on the first render.
        shellWindow.DataContext = shellViewModel;
        shellWindow.Show();

        // Runs after Show, so the window is already visible while initialization is in progress.
        await shellViewModel.InitializeAsync();

        // captureDir is non-null here because captureDesign is true only for a non-whitespace
        // value. Capture waits until initialization finishes.
        if (captureDesign)
            await UiCapture.RunAsync(shellWindow, _host.Services, captureDir!);
    }

    /// <summary>
    /// Covers three sources: exceptions on the UI thread, exceptions on any thread, and exceptions
    /// from faulted tasks that were never observed.
    /// </summary>
    private void ConfigureGlobalExceptionHandling()
    {
        DispatcherUnhandledException += OnDispatcherUnhandledException;
        AppDomain.CurrentDomain.UnhandledException += OnAppDomainUnhandledException;
        TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
    }

    private void OnDispatcherUnhandledException(
        object sender,
        System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        Log.Error(e.Exception, "Unhandled UI-thread exception.");

        MessageBox.Show(
            "Wise Cleaner ran into a problem and recovered. The issue has been logged.\n\n" +
            "If this keeps happening, please contact support.",
            "Wise Cleaner",
            MessageBoxButton.OK,
            MessageBoxImage.Warning);

        // Marking it handled keeps the app running after the message instead of letting WPF
        // terminate it.
        e.Handled = true;
    }

    /// <summary>
    /// This event cannot stop the process from ending; it only gives a chance to log and inform the
    /// user first.
    /// </summary>
    private void OnAppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        // ExceptionObject is typed as object and may not be an Exception, so that case gets a
        // separate message.
        if (e.ExceptionObject is Exception ex)
            Log.Fatal(ex, "Unhandled exception. The application will terminate.");
        else
            Log.Fatal("Unhandled exception of unknown type. The application will terminate.");

        MessageBox.Show(
            "Wise Cleaner ran into an unexpected problem and needs to close. The issue has been logged.\n\n" +
            "If this keeps happening, please contact support.",
            "Wise Cleaner",
            MessageBoxButton.OK,
            MessageBoxImage.Error);
    }

    private void OnUnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
    {
        Log.Error(e.Exception, "Unobserved background task exception.");
        // The exception is logged and then marked observed so it is not escalated further.
        e.SetObserved();
    }

    protected override async void OnExit(ExitEventArgs e)
    {
        // _host is null when startup stopped at the single-instance check, so there is nothing to
        // stop or dispose.
        if (_host is not null)
        {
            await _host.StopAsync();
            _host.Dispose();
        }

        if (_singleInstanceMutex is not null)
        {
            _singleInstanceMutex.ReleaseMutex();
            _singleInstanceMutex.Dispose();
        }

        // Called last so events logged while the host stops are still written before the process
        // ends.
        Log.CloseAndFlush();
        base.OnExit(e);
    }
}

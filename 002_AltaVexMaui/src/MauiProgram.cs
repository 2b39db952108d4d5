using BeComponents;
using BeComponents.Services;
using BeLocalize;
using AltaVex.Maui.Services;
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Be26Native;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using MudBlazor.Services;
using Toolbelt.Blazor.Extensions.DependencyInjection;

namespace AltaVex.Maui;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		// One-time legacy data-folder migration before anything reads paths
		WinUI.LegacyDataFolderMigration.Run();

		// Apply the remembered culture before any Blazor rendering
		MauiCulture.Apply(MauiCulture.Remembered);

		// Set the engine version from the assembly metadata, falling back to the app info version.
		FenbeVan.Model.Be05Model.EngineVersion = typeof(MauiProgram).Assembly.GetName().Version?.ToString()
			?? Microsoft.Maui.ApplicationModel.AppInfo.Current.VersionString;

		var builder = MauiApp.CreateBuilder();
		// Settings from the file beside the app, overridden by environment variables (Section__Key).
		builder.Configuration
			.AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"), optional: true)
			.AddEnvironmentVariables();
		builder
			.UseMauiApp<App>()
			.ConfigureFonts(fonts =>
			{
				fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
			});

		builder.Services.AddMauiBlazorWebView();
		builder.Services.AddBeLocalization();
		builder.Services.AddMudServices(config =>
		{
			// Bottom-center snackbar stack with the outlined variant
			config.SnackbarConfiguration.PositionClass = MudBlazor.Defaults.Classes.Position.BottomCenter;
			config.SnackbarConfiguration.SnackbarVariant = MudBlazor.Variant.Outlined;
		});
		builder.Services.AddHotKeys2();

		// File path from first CLI argument (used when app is launched by double-clicking a .bex)
		var startupArgs = new StartupArgs();
		// Element 0 is the executable path, so a launch file is the next element. Any further
		// arguments are ignored.
		var args = Environment.GetCommandLineArgs();
		if (args.Length > 1)
		{
			var filePath = args[1];
			// Only the extension is checked, case-insensitively. The file's existence is not
			// checked, and any other argument leaves FilePath unset.
			if (filePath.EndsWith(".bex", StringComparison.OrdinalIgnoreCase) || filePath.EndsWith(".bexml", StringComparison.OrdinalIgnoreCase))
				startupArgs.FilePath = filePath;
		}
		// This is registered even without a file, so consumers can always resolve it and find
		// FilePath unset.
		builder.Services.AddSingleton(startupArgs);

		// Settings
		var mauiSettings = new MauiSettingsService();
		builder.Services.AddSingleton<ISettingsService>(mauiSettings);

		// Calculation service (Native engine)
		builder.Services.AddSingleton<ICalculationService, NativeCalculationService>();

		// Undo/redo & keyboard shortcuts
		builder.Services.AddScoped<UndoHistoryService>();
		builder.Services.AddScoped<KeyboardShortcutService>();

		// Model state — one per user session (scoped)
		builder.Services.AddScoped<ModelStateService>();

		// App close guard — singleton, checks unsaved changes when the window closes
		builder.Services.AddSingleton<AppCloseGuard>();

		// Building tree validation — scoped per session
		builder.Services.AddScoped<BuildingValidationService>();

		// UI preferences store
		builder.Services.AddSingleton<IUiPrefsStore, MauiUiPrefsStore>();

		// Theme management
		builder.Services.AddScoped<ThemeService>();

		// MAUI services — file handling, clipboard, paths
		builder.Services.AddScoped<IFileHandlingService, MauiFileHandlingService>();
		builder.Services.AddScoped<IClipboardService, MauiClipboardService>();
		builder.Services.AddSingleton<IWindowTitleService, MauiWindowTitleService>();
		builder.Services.AddScoped<IExcelCacheService, MauiExcelCacheService>();
		builder.Services.AddScoped<ICultureSwitcher, MauiCultureSwitcher>();

		// BEXML auto-save, registered before the help services
		builder.Services.AddScoped<IAutoSaveService, MauiAutoSaveService>();
		builder.Services.AddBeHelp();

		// Field editing input restrictions
		builder.Services.AddSingleton<FieldLimitService>();

		// SOAP license service with a debug log of the exchanges
		builder.Services.AddSingleton<BeComponents.Services.SoapDebugLog>();
		// Named clients are looked up by this exact string. A license call slower than 10 seconds
		// fails instead of waiting on.
		builder.Services.AddHttpClient("Be06Soap", c =>
		{
			c.Timeout = TimeSpan.FromSeconds(10);
		});
		builder.Services.Configure<LicenseOptions>(builder.Configuration.GetSection(LicenseOptions.SectionName));
		builder.Services.AddSingleton<BeComponents.Services.Be06LicenseClient>();
		// This resolves the registered singleton, so ILicenseSoapCaller and Be06LicenseClient
		// share one instance.
		builder.Services.AddSingleton<BeComponents.Services.ILicenseSoapCaller>(sp =>
			sp.GetRequiredService<BeComponents.Services.Be06LicenseClient>());
		builder.Services.AddSingleton<MauiLicenseCache>();
		builder.Services.AddSingleton<ILicenseService, MauiLicenseService>();
		builder.Services.AddSingleton<ILicenseCredentials, SettingsLicenseCredentials>();

		// Release version lookup
		builder.Services.Configure<BuildVersionOptions>(builder.Configuration.GetSection(BuildVersionOptions.SectionName));
		builder.Services.AddHttpClient("BuildVersions", c =>
		{
			// A version lookup slower than 8 seconds fails rather than blocking the check.
			c.Timeout = TimeSpan.FromSeconds(8);
			// GitHub API rejects requests without a User-Agent.
			c.DefaultRequestHeaders.UserAgent.ParseAdd("Be26-VersionCheck");
		});
		builder.Services.AddSingleton<BeComponents.Services.IVersionCheckService, BeComponents.Services.VersionCheckService>();

		return builder.Build();
	}
}

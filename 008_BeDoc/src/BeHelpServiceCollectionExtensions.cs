using System.Globalization;
using BeDoc;
using BuildHelp.Core;
using BuildHelp.Ui;

// In this namespace so MauiProgram finds AddBeHelp beside the other Add* calls without a using of its own.
namespace Microsoft.Extensions.DependencyInjection;

public static class BeHelpServiceCollectionExtensions
{
    public static IServiceCollection AddBeHelp(this IServiceCollection services)
    {
        services.AddScoped<HelpState>();
        // Read per call, so a language switch shows the help pages of the new language.
        services.AddSingleton<IHelpContentSource>(
            new BeHelpContentSource(() => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName));
        return services;
    }
}

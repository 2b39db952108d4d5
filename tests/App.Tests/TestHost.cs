using System.Runtime.CompilerServices;
using Microsoft.Maui.StandIn;

// The program's start is one per process (one UI thread, MAUI's statics): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace App.Tests;

static class TestHost
{
    /// <summary>A data folder of the tests' own and a free port, then the Essentials as the platform has them.</summary>
    [ModuleInitializer]
    internal static void Init()
    {
        Environment.SetEnvironmentVariable("StandIn__AppData", Directory.CreateTempSubdirectory("be26-app-tests").FullName);
        Environment.SetEnvironmentVariable("StandIn__Port", "0");
        StandInEssentials.MakeReady();
    }

    public static string Example => Path.Combine(AppContext.BaseDirectory, "Examples", "Parcelhus.bex");
}

// Stand-in for Microsoft.Maui.Essentials (FileSystem, Platform) and Microsoft.Maui.Hosting
// (MauiApp, MauiAppBuilder): the app data folder comes from EPOSTERMINAL_DATA, the builder
// collects services into Microsoft.Extensions.DependencyInjection.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

namespace Microsoft.Maui.Storage
{
    public static class FileSystem
    {
        /// <summary>EPOSTERMINAL_DATA, else a folder in the user's local application data.</summary>
        public static string AppDataDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("EPOSTERMINAL_DATA");
                if (string.IsNullOrWhiteSpace(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ePOSTerminal");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public static class Platform
    {
        /// <summary>The Android activity of the running app (the stand-in's).</summary>
        public static Android.App.Activity? CurrentActivity { get; set; } = new();
    }
}

namespace Microsoft.Maui.Hosting
{
    public sealed class MauiApp : IDisposable
    {
        internal MauiApp(IServiceProvider services) { Services = services; }
        public IServiceProvider Services { get; }
        public static MauiAppBuilder CreateBuilder() => new();
        public void Dispose() => (Services as IDisposable)?.Dispose();
    }

    public interface IFontCollection
    {
        IFontCollection AddFont(string filename, string? alias = null);
    }

    public sealed class MauiAppBuilder
    {
        /// <summary>
        /// AddFont registers nothing in this stub and just returns the collection, unlike MAUI,
        /// where the file becomes usable under its alias.
        /// </summary>
        private sealed class Fonts : IFontCollection { public IFontCollection AddFont(string filename, string? alias = null) => this; }

        public IServiceCollection Services { get; } = new ServiceCollection();

        public MauiAppBuilder UseMauiApp<TApp>() where TApp : class, IApplication
        {
            Services.AddSingleton<TApp>();
            Services.AddSingleton<IApplication>(sp => sp.GetRequiredService<TApp>());
            return this;
        }

        public MauiAppBuilder ConfigureFonts(Action<IFontCollection> configure) { configure(new Fonts()); return this; }

        public MauiApp Build()
        {
            var services = Services.BuildServiceProvider();
            // Every element's Handler is built from this shared context, so elements have a
            // handler only after Build.
            MauiContext.Root = new MauiContext(services);
            return new MauiApp(services);
        }
    }
}

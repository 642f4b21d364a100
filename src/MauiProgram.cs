/*
 * Builds the MAUI app and fills its DI container, from which App resolves its first page: services
 * are singletons shared app-wide, and pages are transient.
 */
using BrileNix.Pages;
using LorlaNex.Services;
using Microsoft.Extensions.DependencyInjection;

namespace BrileNix;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();

        builder.Services.AddSingleton<ILocalDbService, LocalDbService>();
        builder.Services.AddSingleton<IApiService, ApiService>();
        builder.Services.AddSingleton<ISyncService, SyncService>();
        builder.Services.AddSingleton<IPrintService, PrintService>();
        builder.Services.AddSingleton<IRacunService, RacunService>();
        builder.Services.AddSingleton<IAuthService, AuthService>();
        builder.Services.AddSingleton<KdsNotificationService>();
        builder.Services.AddSingleton<AutoZakljucekService>();

        // Transient pages give a new instance on every resolve, so a page's state is not kept once
        // it is resolved again.
        builder.Services.AddTransient<LoginPage>();
        builder.Services.AddTransient<IzberiMizoPage>();
        builder.Services.AddTransient<IzberiStrankoPage>();
        builder.Services.AddTransient<PlaciloPage>();

        return builder.Build();
    }
}

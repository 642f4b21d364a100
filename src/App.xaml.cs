/*
 * Resolves LoginPage from the injected service provider and opens it, with its navigation bar
 * hidden and bar colours transparent, as the root of a NavigationPage in the window titled
 * ePOSTerminal.
 */
using BrileNix.Pages;
using Microsoft.Extensions.DependencyInjection;

namespace BrileNix;

public partial class App : Application
{
    private readonly IServiceProvider _services;

    public App(IServiceProvider services)
    {
        _services = services;
        InitializeComponent();
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        var loginPage = _services.GetRequiredService<LoginPage>();
        NavigationPage.SetHasNavigationBar(loginPage, false);
        return new Window(new NavigationPage(loginPage) { BarBackgroundColor = Colors.Transparent, BarTextColor = Colors.Transparent }) { Title = "ePOSTerminal" };
    }
}

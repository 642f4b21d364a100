/*
 * A main-menu page that shows a language picker and a clock refreshed every second. Its buttons
 * push other pages onto the navigation stack, each built through the injected service provider,
 * and logout returns to the root page.
 */
using Microsoft.Extensions.DependencyInjection;

namespace BrileNix.Pages;

public partial class MenuConvertedPage : PosContentPage
{
    private readonly IServiceProvider _services;
    private readonly Microsoft.Maui.Dispatching.IDispatcherTimer _timer;

    public MenuConvertedPage(IServiceProvider services)
    {
        _services = services;
        InitializeComponent();

        // The first entry is preselected as the default language.
        LanguageCombo.ItemsSource = new[] { "Slovenščina", "Македонски", "Shqip" };
        LanguageCombo.SelectedIndex = 0;
        // Created from the page's dispatcher, so Tick runs on the UI thread, where setting UraText
        // is allowed.
        _timer = Dispatcher.CreateTimer();
        _timer.Interval = TimeSpan.FromSeconds(1);
        _timer.Tick += (_, _) => UraText.Text = DateTime.Now.ToString("HH:mm:ss");
        _timer.Start();
    }

    /// <summary>
    /// ActivatorUtilities.CreateInstance fills constructor parameters from _services, so TPage
    /// itself need not be registered.
    /// </summary>
    private async Task Navigate<TPage>() where TPage : Page => await Navigation.PushAsync(ActivatorUtilities.CreateInstance<TPage>(_services));
    private void LanguageCombo_SelectionChanged(object sender, EventArgs e) { }
    /// <summary>
    /// Removes every page above the root from the stack.
    /// </summary>
    private async void Logout_Click(object sender, EventArgs e) => await Navigation.PopToRootAsync();
    private async void PosTerminal_Click(object sender, EventArgs e) => await Navigate<PosTerminalPage>();
    private async void ArhivRacunov_Click(object sender, EventArgs e) => await Navigate<ArhivRacunovPage>();
    private async void Narocila_Click(object sender, EventArgs e) => await Navigate<NarocilaPage>();
    private async void Porocila_Click(object sender, EventArgs e) => await Navigate<PorocilaPage>();
    private async void Nastavitve_Click(object sender, EventArgs e) => await Navigate<NastavitvePage>();
    private async void Zakljucek_Click(object sender, EventArgs e) => await Navigate<ZakljucekPage>();
}

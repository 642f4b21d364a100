/*
 * Builds the sign-in screen of a POS terminal and decides which page follows it. Each time the
 * page appears, it prepares the local database, restores the language, theme and last e-mail, and
 * fixes the API base URL. If a stored login is still valid, it restores the saved branch and
 * register and goes straight to the menu or to the selection page. A manual login calls the API,
 * turns the reply into a PrijavaInfo, merges the saved selection, stores it, and runs one-time
 * syncs for each register before opening the menu. The _navigated flag makes the open methods push
 * at most one page until a new login resets it.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Shapes;
using LorlaNex.Models.LocalCache;
using LorlaNex.Services;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace BrileNix.Pages;

public sealed class LoginPage : ContentPage
{
    private readonly ILocalDbService _localDb;
    private readonly IApiService _apiService;
    private readonly ISyncService _syncService;
    private readonly IServiceProvider _services;
    /// <summary>
    /// Read once, when the type is first used: the environment variable wins, and the literal is
    /// used only when the variable is unset.
    /// </summary>
    private static readonly string DefaultApiUrl = Environment.GetEnvironmentVariable("EPOSTERMINAL_API_URL") ?? "https://api.backoffice.example";

    private readonly Entry _emailEntry;
    private readonly Entry _passwordEntry;
    private readonly Label _statusLabel = new() { Text = "Pripravljeno", TextColor = Colors.Gray };
    private readonly Button _loginButton = new() { Text = "Prijava" };
    /// <summary>
    /// The current login record; it is replaced by the stored one on each initialization and by a
    /// fresh one after a successful manual login.
    /// </summary>
    private PrijavaInfo? _prijava;
    /// <summary>
    /// Guards OpenSelectionAsync and OpenMenuAsync so that only the first call pushes a page; only
    /// LoginAsync clears it, so returning to this page does not auto-navigate again.
    /// </summary>
    private bool _navigated;

    public LoginPage(ILocalDbService localDb, IApiService apiService, ISyncService syncService, IServiceProvider services)
    {
        _localDb = localDb;
        _apiService = apiService;
        _syncService = syncService;
        _services = services;
        Title = "ePOSTerminal";
        _emailEntry = new Entry { Placeholder = "Email", Keyboard = Keyboard.Email };
        _passwordEntry = new Entry { Placeholder = "Geslo", IsPassword = true };

        Background = new LinearGradientBrush
        {
            StartPoint = new Point(0, 0),
            EndPoint = new Point(1, 1),
            GradientStops =
            {
                new GradientStop(Color.FromArgb("#E0F2FE"), 0.0f),
                new GradientStop(Color.FromArgb("#F8FAFC"), 0.45f),
                new GradientStop(Color.FromArgb("#DCFCE7"), 1.0f)
            }
        };

        NavigationPage.SetHasNavigationBar(this, false);

        // async lambda: exceptions are caught inside LoginAsync, so none escape the event handler.
        _loginButton.Clicked += async (_, _) => await LoginAsync();
        _loginButton.BackgroundColor = Color.FromArgb("#0EA5E9");
        _loginButton.TextColor = Colors.White;
        _loginButton.FontAttributes = FontAttributes.Bold;
        _loginButton.HeightRequest = 52;
        _loginButton.CornerRadius = 12;

        Content = new Grid
        {
            Padding = 20,
            Children =
            {
                new Border
                {
                    // Caps the card width so the form stays narrow on wide screens while the grid
                    // still fills the page.
                    MaximumWidthRequest = 460,
                    Stroke = Color.FromArgb("#BAE6FD"),
                    StrokeThickness = 1,
                    BackgroundColor = Color.FromArgb("#F8FAFC"),
                    Padding = new Thickness(24, 28),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    StrokeShape = new RoundRectangle { CornerRadius = 18 },
                    Content = new VerticalStackLayout
                    {
                        Spacing = 14,
                        Children =
                        {
                            new Image
                            {
                                Source = "lorlanex_logo.png",
                                HeightRequest = 92,
                                Aspect = Aspect.AspectFit,
                                HorizontalOptions = LayoutOptions.Center
                            },
                            new Label
                            {
                                Text = "ePOSTerminal",
                                FontSize = 32,
                                FontAttributes = FontAttributes.Bold,
                                TextColor = Color.FromArgb("#075985"),
                                HorizontalTextAlignment = TextAlignment.Center
                            },
                            new Label
                            {
                                Text = "Prijava v POS terminal",
                                FontSize = 16,
                                TextColor = Color.FromArgb("#16A34A"),
                                HorizontalTextAlignment = TextAlignment.Center
                            },
                            Card(_emailEntry),
                            Card(_passwordEntry),
                            _loginButton,
                            _statusLabel
                        }
                    }
                }
            }
        };
    }

    /// <summary>
    /// async void is what the override allows; InitializeAsync catches its own exceptions, and it
    /// runs again on every appearance, including after navigating back.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        ThemeService.ApplyToPage(this);
        await InitializeAsync();
    }

    /// <summary>
    /// Wraps an entry in a white rounded box with a thin border so both inputs share one look.
    /// </summary>
    private static Border Card(View content)
    {
        return new Border
        {
            Stroke = Color.FromArgb("#CBD5E1"),
            StrokeThickness = 1,
            BackgroundColor = Color.FromArgb("#FFFFFF"),
            Padding = new Thickness(12, 4),
            StrokeShape = new RoundRectangle { CornerRadius = 8 },
            Content = content
        };
    }

    private async Task InitializeAsync()
    {
        try
        {
            await _localDb.InitializeAsync();
            // The language falls back in two steps: the "Language" setting first, then "Jezik",
            // then "sl".
            var jezik = await _localDb.GetNastavitevAsync("Jezik", "sl");
            LocalizationService.SetLanguage(await _localDb.GetNastavitevAsync("Language", jezik));
            ThemeService.SetTheme(await _localDb.GetNastavitevAsync("Tema", "Svetla"));
            ThemeService.ApplyToPage(this);
            // The base URL is set and saved before any API call, so the saved value always matches
            // DefaultApiUrl.
            _apiService.SetBaseUrl(DefaultApiUrl);
            await _localDb.SaveNastavitevAsync("ApiBaseUrl", DefaultApiUrl, "URL do backoffice API-ja");

            var zadnjiEmail = await _localDb.GetNastavitevAsync("ZadnjiEmail", "");
            if (!string.IsNullOrWhiteSpace(zadnjiEmail))
            {
                _emailEntry.Text = zadnjiEmail;
            }

            _prijava = await _localDb.GetPrijavaAsync();
            // Auto sign-in needs both a valid flag and a non-blank token; otherwise the page
            // simply waits for manual input.
            if (_prijava?.JeVeljavna == true && !string.IsNullOrWhiteSpace(_prijava.Token))
            {
                _apiService.SetAuthToken(_prijava.Token);
                // A saved branch/register pair leads to the menu after the first-run POS sync;
                // without one, the user must pick them on the selection page. Only the POS invoice
                // sync runs on this path, not the FURS one.
                if (await ApplySavedSelectionAsync(_prijava))
                {
                    await EnsureInitialPosRacuniSyncAsync(_prijava);
                    await OpenMenuAsync(_prijava);
                }
                else
                {
                    await OpenSelectionAsync(_prijava);
                }
            }
        }
        catch (Exception ex)
        {
            SetStatus($"Napaka pri inicializaciji: {ex.Message}", true);
        }
    }

    private async Task LoginAsync()
    {
        // Checked before the try block, so the button is never disabled for this early return.
        if (string.IsNullOrWhiteSpace(_emailEntry.Text) || string.IsNullOrWhiteSpace(_passwordEntry.Text))
        {
            SetStatus("Vnesi email in geslo.", true);
            return;
        }

        try
        {
            _loginButton.IsEnabled = false;
            SetStatus("Prijava ...");
            _apiService.SetBaseUrl(DefaultApiUrl);
            await _localDb.SaveNastavitevAsync("ApiBaseUrl", DefaultApiUrl, "URL do backoffice API-ja");

            // The e-mail is trimmed but the password is sent exactly as typed.
            var result = await _apiService.LoginAsync(_emailEntry.Text.Trim(), _passwordEntry.Text);
            if (!result.Success || result.Data?.Uporabnik == null)
            {
                // Returns inside try, so the finally block still re-enables the button.
                SetStatus(result.ErrorMessage ?? "Prijava ni uspela.", true);
                return;
            }

            var user = result.Data.Uporabnik;
            _prijava = new PrijavaInfo
            {
                Email = _emailEntry.Text.Trim(),
                Token = result.Data.Token,
                RefreshToken = result.Data.RefreshToken,
                TokenPotece = result.Data.Potece,
                UporabnikID = user.UporabnikID,
                Ime = user.Ime,
                Priimek = user.Priimek,
                Vloga = user.Vloga,
                RacunID = user.RacunID,
                NazivPodjetja = user.NazivPodjetja,
                DavcnaStevilka = user.DavcnaStevilka,
                NaslovPodjetja = user.Naslov,
                PostaPodjetja = user.Posta,
                KrajPodjetja = user.Kraj,
                DrzavaPodjetja = user.Drzava,
                TelefonPodjetja = user.Telefon,
                DatumPrijave = DateTime.Now,
                JeVeljavna = true
            };
            // Its return value is ignored here; the merge matters because it must happen before
            // SavePrijavaAsync so the stored record carries the branch and register.
            await ApplySavedSelectionAsync(_prijava);
            await _localDb.SavePrijavaAsync(_prijava);
            await _localDb.SaveNastavitevAsync("ZadnjiEmail", _emailEntry.Text.Trim());
            // Reset so this login can navigate even if an earlier flow already pushed a page.
            _navigated = false;

            if (_prijava.PoslovalnicaID.HasValue && _prijava.BlagajnaID.HasValue)
            {
                // FURS sync runs first, then the POS invoice sync. Each catches its own errors, so
                // a failed sync shows a status message but does not stop opening the menu.
                await EnsureInitialFursSyncAsync(_prijava);
                await EnsureInitialPosRacuniSyncAsync(_prijava);
                await OpenMenuAsync(_prijava);
            }
            else
            {
                await OpenSelectionAsync(_prijava);
            }
        }
        catch (Exception ex)
        {
            SetStatus($"Napaka: {ex.Message}", true);
        }
        finally
        {
            _loginButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// Status text is grey-blue for progress and orange-red when error is true.
    /// </summary>
    private void SetStatus(string text, bool error = false)
    {
        _statusLabel.Text = text;
        _statusLabel.TextColor = error ? Colors.OrangeRed : Color.FromArgb("#475569");
    }

    /// <summary>
    /// Overwrites the record's branch and register with the saved settings when both parse as
    /// integers, and reports whether the record now has both IDs.
    /// </summary>
    private async Task<bool> ApplySavedSelectionAsync(PrijavaInfo prijava)
    {
        var poslovalnicaIdText = await _localDb.GetNastavitevAsync("SelectedPoslovalnicaID");
        var blagajnaIdText = await _localDb.GetNastavitevAsync("SelectedBlagajnaID");

        // If either setting is missing or not a number, nothing changes. For example, "3" and ""
        // leave prijava as is, and the result depends only on the IDs it already held.
        if (!int.TryParse(poslovalnicaIdText, out var poslovalnicaId) ||
            !int.TryParse(blagajnaIdText, out var blagajnaId))
        {
            return prijava.PoslovalnicaID.HasValue && prijava.BlagajnaID.HasValue;
        }

        prijava.PoslovalnicaID = poslovalnicaId;
        prijava.BlagajnaID = blagajnaId;
        // Saved names fall back to the names the record already had, so a missing name setting
        // keeps the old one.
        prijava.PoslovalnicaNaziv = await _localDb.GetNastavitevAsync("SelectedPoslovalnicaNaziv", prijava.PoslovalnicaNaziv);
        prijava.BlagajnaNaziv = await _localDb.GetNastavitevAsync("SelectedBlagajnaNaziv", prijava.BlagajnaNaziv);
        return true;
    }

    private async Task OpenSelectionAsync(PrijavaInfo prijava)
    {
        if (_navigated) return;
        _navigated = true;
        // ActivatorUtilities takes prijava as an explicit argument and resolves the page's other
        // constructor parameters from _services.
        await Navigation.PushAsync(ActivatorUtilities.CreateInstance<PoslovalnicaBlagajnaPage>(_services, prijava));
    }

    private async Task OpenMenuAsync(PrijavaInfo prijava)
    {
        if (_navigated) return;
        _navigated = true;
        await Navigation.PushAsync(ActivatorUtilities.CreateInstance<MenuPage>(_services, prijava));
    }

    private async Task EnsureInitialPosRacuniSyncAsync(PrijavaInfo prijava)
    {
        if (!prijava.PoslovalnicaID.HasValue || !prijava.BlagajnaID.HasValue) return;

        // The flag is kept per branch and register, e.g. branch 3 and register 7 give
        // "InitialPosRacuniSync_3_7", so each pair syncs once.
        var key = $"InitialPosRacuniSync_{prijava.PoslovalnicaID.Value}_{prijava.BlagajnaID.Value}";
        // Only the stored text "True" (any case) counts as done; a missing or unreadable value
        // means the sync runs.
        var alreadyDone = bool.TryParse(await _localDb.GetNastavitevAsync(key, "False"), out var value) && value;
        if (alreadyDone) return;

        try
        {
            SetStatus("Prvi zagon: prenašam POS račune, postavke in plačila ...");
            // The call gets the account and branch IDs; the register ID is used only in the flag
            // key.
            var result = await _syncService.SyncAllAsync(prijava.RacunID, prijava.PoslovalnicaID.Value);
            if (result.Success)
            {
                // The flag is written only on success, so a failed or thrown sync is tried again
                // on the next login or start.
                await _localDb.SaveNastavitevAsync(key, "True", "Prvi prenos POS računov za blagajno");
                SetStatus($"Preneseno POS računov: {result.PosRacuniCount}");
            }
            else
            {
                // Prefers ErrorMessage and uses Message when it is null.
                SetStatus($"Prenos računov ni uspel: {result.ErrorMessage ?? result.Message}", true);
            }
        }
        catch (Exception ex)
        {
            SetStatus($"Prenos računov ni uspel: {ex.Message}", true);
        }
    }

    private async Task EnsureInitialFursSyncAsync(PrijavaInfo prijava)
    {
        if (!prijava.PoslovalnicaID.HasValue || !prijava.BlagajnaID.HasValue) return;

        // Same once-per-pair flag scheme as the POS sync, under its own key prefix, so the two are
        // tracked separately.
        var key = $"InitialFursSync_{prijava.PoslovalnicaID.Value}_{prijava.BlagajnaID.Value}";
        var alreadyDone = bool.TryParse(await _localDb.GetNastavitevAsync(key, "False"), out var value) && value;
        if (alreadyDone) return;

        try
        {
            SetStatus("Prvi zagon: prenašam FURS nastavitve ...");
            var result = await _syncService.SyncFiskalizacijaSlovenijaAsync(prijava.PoslovalnicaID.Value, prijava.BlagajnaID.Value);
            if (result.Success)
            {
                // On success the status text is left unchanged, and the POS sync that follows in
                // LoginAsync then replaces it.
                await _localDb.SaveNastavitevAsync(key, "True", "Prvi prenos FURS nastavitev");
            }
            else
            {
                SetStatus($"FURS prenos ni uspel: {result.ErrorMessage}", true);
            }
        }
        catch (Exception ex)
        {
            SetStatus($"FURS prenos ni uspel: {ex.Message}", true);
        }
    }
}

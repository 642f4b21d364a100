/*
 * Shows the active rooms of the logged-in branch, each with its active tables as coloured buttons.
 * A button's colour comes from the newest open order on that table or from the table's stored
 * status. Tapping a table writes it, and any open order on it, into the local settings store and
 * then opens the POS terminal. The customer picker writes to the same settings keys. Opening a
 * different table than the stored one clears that customer selection.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Layouts;
using LorlaNex.Models.LocalCache;
using LorlaNex.Services;

namespace BrileNix.Pages;

/// <summary>
/// Izbira mize: prostori in mize poslovalnice s statusom; izbrana miza odpre POS terminal z njenim naročilom.
/// </summary>
public sealed class IzberiMizoPage : PosContentPage
{
    private readonly ILocalDbService _localDb;
    private readonly IServiceProvider _services;
    /// <summary>
    /// Rebuilt from scratch on every load: one heading label plus one wrapping table layout per
    /// room.
    /// </summary>
    private readonly VerticalStackLayout _prostoriPanel = new() { Spacing = 12 };
    private readonly Label _statusText = new() { FontSize = 13, TextColor = Color.FromArgb("#475569") };

    public IzberiMizoPage(ILocalDbService localDb, IServiceProvider services)
    {
        _localDb = localDb;
        _services = services;
        Title = LocalizationService.GetString("Miza.Title");
        var nazaj = SmallButton(LocalizationService.GetString("Miza.Back"));
        nazaj.Clicked += async (_, _) => await Navigation.PopAsync();
        // Three rows: the heading stays in row 0 by default, the scrollable room list fills row 1,
        // and the back button with status text sits in row 2.
        Content = new Grid
        {
            Padding = new Thickness(16),
            RowSpacing = 10,
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Auto) },
            Children =
            {
                new Label { Text = LocalizationService.GetString("Miza.Heading"), FontSize = 26, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#0F172A") },
                Vrstica(new ScrollView { Content = _prostoriPanel }, 1),
                Vrstica(new HorizontalStackLayout { Spacing = 12, Children = { nazaj, _statusText } }, 2)
            }
        };
    }

    /// <summary>
    /// Reloads every time the page becomes visible again, so table colours reflect orders opened or
    /// closed meanwhile.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await NaloziMizeAsync();
    }

    /// <summary>
    /// Sets the Grid row attached property and returns the same view so it can be placed inline in
    /// the Children initializer.
    /// </summary>
    private static View Vrstica(View view, int vrstica)
    {
        Grid.SetRow(view, vrstica);
        return view;
    }

    private async Task NaloziMizeAsync()
    {
        await _localDb.InitializeAsync();
        // With no stored login the branch id falls back to 0, and rooms are queried for that id.
        var poslovalnicaId = (await _localDb.GetPrijavaAsync())?.PoslovalnicaID ?? 0;
        // Inactive rooms are dropped; rooms sort by VrstniRed, and equal values sort by name.
        var prostori = (await _localDb.GetProstoriAsync(poslovalnicaId)).Where(p => p.JeAktiven).OrderBy(p => p.VrstniRed).ThenBy(p => p.Naziv).ToList();
        // Open orders are fetched once and matched to tables in memory; orders without a table can
        // never colour a button, so they are excluded here.
        var odprta = (await _localDb.GetAktivnaNarocilaAsync()).Where(n => n.MizaID.HasValue).ToList();

        // Without clearing, each appearance would append a second copy of every room.
        _prostoriPanel.Clear();
        // Setting an empty string when rooms exist removes an earlier "no rooms" message.
        _statusText.Text = prostori.Count == 0 ? LocalizationService.GetString("Miza.NoRooms") : "";
        foreach (var prostor in prostori)
        {
            var mize = new FlexLayout { Wrap = FlexWrap.Wrap, Direction = FlexDirection.Row };
            // Tables are queried per room; labels sort as strings, so "M10" comes before "M2".
            foreach (var miza in (await _localDb.GetMizeAsync(prostor.ProstorID)).Where(m => m.JeAktivna).OrderBy(m => m.Oznaka))
            {
                // If one table has several open orders, the one created last is used; the result
                // is null when none match.
                var narocilo = odprta.Where(n => n.MizaID == miza.MizaID).OrderByDescending(n => n.DatumKreiranja).FirstOrDefault();
                mize.Add(MizaGumb(miza, narocilo));
            }

            _prostoriPanel.Add(new Label { Text = prostor.Naziv, FontSize = 18, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#0F172A") });
            _prostoriPanel.Add(mize);
        }
    }

    private Button MizaGumb(Miza miza, NarociloLokalno? narocilo)
    {
        // An open order wins over the stored status, so a table marked "Rezervirano" that has an
        // order still shows as occupied in red. Any status other than the two exact strings shows
        // as free.
        var (status, barva) = narocilo != null || miza.Status == "Zasedeno"
            ? ("Miza.Status.Occupied", "#DC2626")
            : miza.Status == "Rezervirano"
                ? ("Miza.Status.Reserved", "#F59E0B")
                : ("Miza.Status.Free", "#16A34A");
        var gumb = new Button
        {
            Text = $"{miza.Oznaka} · {LocalizationService.GetString(status)}",
            WidthRequest = 140,
            HeightRequest = 90,
            Margin = new Thickness(6),
            BackgroundColor = Color.FromArgb(barva),
            TextColor = Colors.White,
            FontAttributes = FontAttributes.Bold
        };
        // The handler captures the order found at load time, so a stale button opens whatever
        // order existed on the last reload.
        gumb.Clicked += async (_, _) => await OdpriMizoAsync(miza, narocilo);
        return gumb;
    }

    private async Task OdpriMizoAsync(Miza miza, NarociloLokalno? narocilo)
    {
        // Compares as strings; a missing setting also differs. Reopening the same table keeps its
        // selected customer and price group.
        if (await _localDb.GetNastavitevAsync("CurrentMizaID") != miza.MizaID.ToString())
            foreach (var kljuc in new[] { "CurrentStrankaID", "CurrentStrankaNaziv", "CurrentCenovnaSkupinaID" })
                await _localDb.DeleteNastavitevAsync(kljuc); // stranka velja le za mizo, pri kateri je izbrana
        await _localDb.SaveNastavitevAsync("CurrentMizaID", miza.MizaID.ToString(), "Trenutna miza");
        await _localDb.SaveNastavitevAsync("CurrentMizaOznaka", miza.Oznaka, "Trenutna miza oznaka");
        // With no open order the old order id is removed, so the previous table's order id does
        // not remain stored.
        if (narocilo != null)
            await _localDb.SaveNastavitevAsync("CurrentNarociloID", narocilo.LocalID.ToString(), "Trenutno naročilo");
        else
            await _localDb.DeleteNastavitevAsync("CurrentNarociloID");

        // All settings are saved before the push. ActivatorUtilities resolves the terminal's
        // constructor arguments from the service provider without the page itself being
        // registered.
        await Navigation.PushAsync(ActivatorUtilities.CreateInstance<PosTerminalPage>(_services));
    }
}

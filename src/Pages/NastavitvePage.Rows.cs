/*
 * Holds the row records bound to the settings lists and the click handlers that delete entries
 * from them. Each handler reads an int ID from the clicked button's CommandParameter, awaits the
 * matching delete on _localDb, then reloads the affected list so the removed row disappears.
 */
using Microsoft.Maui.Controls;
using LorlaNex.Models.LocalCache;
using LorlaNex.Services;
using System.Runtime.CompilerServices;

namespace BrileNix.Pages;

public partial class NastavitvePage : PosContentPage
{
    
    private sealed record ArtikelMestoRow(string ArtikelNaziv, string MestoNaziv, int ArtikelID, int ProizvodnoMestoID);

    private sealed record PovezavaRow(int ID, string MestoNaziv, string TiskalnikNaziv, string TipPovezave);

    private sealed record MizaRow(int MizaID, string Oznaka, string ProstorNaziv, int Kapaciteta);
    /// <summary>
    /// Clicks whose sender isn't a Button or whose CommandParameter isn't a boxed int, such as
    /// null, do nothing.
    /// </summary>
    private async void OnBrisiMizoClicked(object? sender, EventArgs e)
    {
        if (sender is Button btn && btn.CommandParameter is int mizaId)
        {
            await _localDb.DeleteMizaAsync(mizaId);
            // The reload runs only after the delete completes, so the refreshed list no longer
            // contains the row.
            await LoadMizeAsync();
        }
    }
    private async void OnBrisiPovezavoClicked(object sender, EventArgs e)
    {
        if ((sender as Button)?.CommandParameter is int povezavaId)
        {
            await _localDb.DeleteProizvodnoMestoTiskalnikAsync(povezavaId);
            await OsveziPovezaveGridAsync();
        }
    }
    private async void OnBrisiProstorClicked(object? sender, EventArgs e)
    {
        if ((sender as Button)?.CommandParameter is int prostorId)
        {
            await _localDb.DeleteProstorAsync(prostorId);
            await LoadProstoriAsync();
        }
    }
    private async void OnBrisiOpomboClicked(object sender, EventArgs e)
    {
        if ((sender as Button)?.CommandParameter is int opomboId)
        {
            await _localDb.DeleteOpomboAsync(opomboId);
            await NaloziOpombeAsync();
        }
    }


}

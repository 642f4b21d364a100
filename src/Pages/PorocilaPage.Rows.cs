/*
 * Declares two private positional records nested in PorocilaPage, each an immutable row with value
 * equality, for its article and stock reports.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace BrileNix.Pages
{
    public partial class PorocilaPage : PosContentPage
    {
        /// <summary>
        /// Positional record, so arguments bind by order: ArtikelID, Naziv, Kolicina, Promet, Cena.
        /// </summary>
        private sealed record ArticleReportRow(
            int ArtikelID,
            string Naziv,
            decimal Kolicina,
            decimal Promet,
            decimal Cena);

        /// <summary>
        /// Status is a plain string, so the type accepts any value; rows are equal when all six
        /// fields match.
        /// </summary>
        private sealed record ZalogaReportRow(
            int ArtikelID,
            string ArtikelNaziv,
            string EAN,
            decimal KolicinaNaZalogi,
            decimal MinZaloga,
            string Status);
    }
}

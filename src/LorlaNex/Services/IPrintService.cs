using LorlaNex.Models.LocalCache;

namespace LorlaNex.Services
{
    /// <summary>
    /// Service za tiskanje naročil in artiklov na kuhinjske tiskalnike
    /// </summary>
    public interface IPrintService
    {
        /// <summary>
        /// Natisne celotno naročilo za pripravo
        /// </summary>
        Task<PrintResult> PrintNarociloAsync(NarociloLokalno narocilo, List<NarociloPostavkaLokalno> postavke);
        
        /// <summary>
        /// Natisne posamezen artikel (za dodajanje na obstoječe naročilo)
        /// </summary>
        Task<PrintResult> PrintNovArtikelAsync(string miza, string delavec, string artikelNaziv, decimal kolicina, int artikelId, int proizvodnoMestoId = 0);
        
        /// <summary>
        /// Natisne storno artikel
        /// </summary>
        Task<PrintResult> PrintStornoArtikelAsync(string miza, string delavec, string artikelNaziv, decimal kolicina, int artikelId, int proizvodnoMestoId = 0);
        
        /// <summary>
        /// Natisne spremembo kolicine
        /// </summary>
        Task<PrintResult> PrintSpremembaKolicineAsync(string miza, string delavec, string artikelNaziv, decimal kolicina, bool jePovecanje, int artikelId, int proizvodnoMestoId = 0);
    }
}

/*
 * Holds one POS cart line with its derived total and the VAT contained in that total, and a
 * separate payment entry that records the method, amount and reference for a sale.
 */
using LorlaNex.Services;

namespace LorlaNex.Models;

/// <summary>
/// Item v košarici za POS
/// </summary>
public class CartItem
{
    public int ArtikelID { get; set; }
    public string Naziv { get; set; } = string.Empty;
    public decimal Kolicina { get; set; }
    public decimal Cena { get; set; }
    public decimal StopnjaDDV { get; set; }
    public decimal Popust { get; set; }
    public decimal PopustProcent { get; set; }
    public int? ProizvodnoMestoID { get; set; }
    public string Opomba { get; set; } = string.Empty;

    // Artikel reference
    public ArtikelDTO? Artikel { get; set; }

    // Izračunane vrednosti
    public decimal Skupaj
    {
        get
        {
            // A linked article's ProdajnaCena overrides Cena, and a positive Popust is an absolute
            // amount that takes precedence over PopustProcent; for example, 2 × 10 at 10% with
            // Popust 0 gives 20 − 2 = 18.
            var cena = Artikel?.ProdajnaCena ?? Cena;
            var osnova = Kolicina * cena;
            var znesekPopusta = Popust > 0 ? Popust : osnova * (PopustProcent / 100m);
            return osnova - znesekPopusta;
        }
    }

    public decimal DDV
    {
        get
        {
            // A zero or negative rate returns 0.
            var ddvStopnja = Artikel?.StopnjaDDV ?? StopnjaDDV;
            if (ddvStopnja <= 0) return 0;
            // Extracts the VAT already inside the gross total: at rate 22, 18 − 18/1.22 ≈ 3.25.
            return Skupaj - (Skupaj / (1 + ddvStopnja / 100m));
        }
    }
}

/// <summary>
/// Item za plačilo
/// </summary>
public class PlaciloItem
{
    public int NacinPlacilaID { get; set; }
    public string Naziv { get; set; } = string.Empty;
    public decimal Znesek { get; set; }
    public string NacinPlacilaNaziv { get; set; } = string.Empty;
    public string Sifra { get; set; } = string.Empty;
    public string ReferencnaStevilka { get; set; } = string.Empty;
}

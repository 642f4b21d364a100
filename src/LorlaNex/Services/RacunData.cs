using LorlaNex.Models;

namespace LorlaNex.Services;

/// <summary>
/// Podatki za ustvarjanje računa
/// </summary>
public class RacunData
{
    public int PoslovalnicaID { get; set; }
    public int BlagajnaID { get; set; }
    
    // Miza
    public int? MizaID { get; set; }
    public string? MizaOznaka { get; set; }
    
    // Delavec
    public int? DelavecID { get; set; }
    public string? DelavecIme { get; set; }
    
    // Zneski
    public decimal TotalZnesek { get; set; }
    /// <summary>
    /// TotalZnesek is the amount after the discount. A receipt without items prints TotalZnesek +
    /// Popust as the gross total.
    /// </summary>
    public decimal Popust { get; set; }
    
    // Postavke na računu
    public List<CartItem> Postavke { get; set; } = new();
    
    // Plačila
    public List<PlaciloItem> Placila { get; set; } = new();
    
    // Stranka (opcijsko)
    public int? StrankaID { get; set; }
    
    // Opomba
    public string? Opomba { get; set; }
    
    // FURS podatki
    public string? StevilkaRacuna { get; set; }
    public DateTime? DatumIzdaje { get; set; }  // Ob kopiji: datum izvirnega računa
    /// <summary>
    /// CreateAndSendRacunAsync fills these when Slovenian fiscalisation is active. Any one of ZOI,
    /// EOR or QRVsebina being set makes the receipt print its fiscal block.
    /// </summary>
    public string? ZOI { get; set; }
    public string? EOR { get; set; }
    public string? QRVsebina { get; set; }  // Celoten niz za QR kodo (zapackan podpisan račun)
    /// <summary>
    /// Printed on the receipt only while EOR is still empty.
    /// </summary>
    public string? FursStatus { get; set; }
}

/// <summary>
/// Rezultat ustvarjanja računa
/// </summary>
public class RacunResult
{
    public bool Success { get; set; }
    public string? StevilkaRacuna { get; set; }
    public int? PosRacunID { get; set; }
    public string? ErrorMessage { get; set; }
}

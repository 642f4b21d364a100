
/*
 * Holds the result of a data sync: a success flag, message texts and one count per synchronised
 * record type, all as plain settable properties.
 */
namespace LorlaNex.Services;

public class SyncResult
{
    public bool Success { get; set; }
    public string Message { get; set; }
    public int ArtikliCount { get; set; }
    public int KategorijeCount { get; set; }
    public int CenikiCount { get; set; }
    public int NaciniPlacilCount { get; set; }
    public int StrankeCount { get; set; }
    public int ProizvodnaMestaCount { get; set; }
    public int DelavciCount { get; set; }
    public int SkladiscaCount { get; set; }
    public int EnoteMereCount { get; set; }
    public int NabavneSkupineCount { get; set; }
    public int CenovneSkupineCount { get; set; }
    public int DobaviteljiCount { get; set; }
    public int TiskalnikiCount { get; set; }
    public int UporabnikiCount { get; set; }
    public int PoslovalniceCount { get; set; }
    public int PosRacuniCount { get; set; }
    /// <summary>
    /// Nullable, unlike Message; nothing here ties it to Success.
    /// </summary>
    public string? ErrorMessage { get; set; }
}

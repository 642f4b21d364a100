// Stand-in for the backoffice server's database: the in-memory state of the Backoffice stand-in,
// loaded from seed.json. Entities are the app's own DTOs (wire names from their JsonProperty),
// extended where the backoffice keeps more than the app reads.
using LorlaNex.Services;
using Newtonsoft.Json;

namespace Backoffice;

public class Uporabnik : UporabnikDTO
{
    [JsonProperty("racunID")] public int RacunID { get; set; }
    [JsonProperty("poslovalnicaID")] public int? PoslovalnicaID { get; set; }
    [JsonProperty("telefon")] public string? Telefon { get; set; }
    [JsonProperty("geslo")] public string? Geslo { get; set; }
    public bool ShouldSerializeGeslo() => false;
}

public class Artikel : ArtikelDTO
{
    [JsonProperty("skupinaNabavnaID")] public int? SkupinaNabavnaID { get; set; }
    [JsonProperty("enotaMereID")] public int EnotaMereID { get; set; }
    [JsonProperty("nabavnaCena")] public decimal NabavnaCena { get; set; }
    [JsonProperty("minZaloga")] public decimal? MinZaloga { get; set; }
    [JsonProperty("optimalnaZaloga")] public decimal? OptimalnaZaloga { get; set; }
}

/// <summary>Gibanje zaloge v skladišču; zaloga je vsota gibanj, FIFO sloji so prejemi.</summary>
public class Gibanje : GibanjeZalogeDTO
{
    [JsonProperty("skladisceID")] public int SkladisceID { get; set; }
    [JsonProperty("nabavnaCena")] public decimal NabavnaCena { get; set; }
}

public class PosRacun : PosRacunResponse
{
    [JsonIgnore] public List<PosRacunDetailPostavkaDto> Postavke { get; set; } = new();
    [JsonIgnore] public List<PosRacunDetailPlaciloDto> Placila { get; set; } = new();
}

public class Inventura : InventuraDTO
{
    [JsonProperty("skladisceID")] public int SkladisceID { get; set; }
    [JsonProperty("postavke")] public List<InventuraPostavka> Postavke { get; set; } = new();
}

public class InventuraPostavka
{
    [JsonProperty("postavkaID")] public int PostavkaID { get; set; }
    [JsonProperty("artikelID")] public int ArtikelID { get; set; }
    [JsonProperty("kolicinaKnjizna")] public decimal KolicinaKnjizna { get; set; }
    [JsonProperty("kolicinaPopisana")] public decimal? KolicinaPopisana { get; set; }
    [JsonProperty("opomba")] public string? Opomba { get; set; }
}

public class Normativ : NormativDTO
{
    [JsonProperty("kolicinaKonca")] public decimal KolicinaKonca { get; set; }
    [JsonProperty("strosekDela")] public decimal StrosekDela { get; set; }
    [JsonProperty("strosekRezije")] public decimal StrosekRezije { get; set; }
    [JsonProperty("aktivno")] public bool Aktivno { get; set; }
    [JsonProperty("postavke")] public List<NormativPostavka> Postavke { get; set; } = new();
}

public class NormativPostavka
{
    [JsonProperty("postavkaID")] public int PostavkaID { get; set; }
    [JsonProperty("artikelID")] public int ArtikelID { get; set; }
    [JsonProperty("kolicina")] public decimal Kolicina { get; set; }
}

public class Prevzem : PrevzemDTO
{
    [JsonProperty("skladisceID")] public int SkladisceID { get; set; }
    [JsonProperty("datum")] public DateTime Datum { get; set; }
    [JsonProperty("postavke")] public List<CreatePrevzemPostavkaDto> Postavke { get; set; } = new();
}

public class Podatki
{
    [JsonProperty("podjetja")] public List<RacunInfo> Podjetja { get; set; } = new();
    [JsonProperty("uporabniki")] public List<Uporabnik> Uporabniki { get; set; } = new();
    [JsonProperty("poslovalnice")] public List<PoslovalnicaDTO> Poslovalnice { get; set; } = new();
    [JsonProperty("blagajne")] public List<BlagajnaDTO> Blagajne { get; set; } = new();
    [JsonProperty("stevilcenje")] public List<StevilcenjeNastavitevDTO> Stevilcenje { get; set; } = new();
    [JsonProperty("delavci")] public List<DelavecDTO> Delavci { get; set; } = new();
    [JsonProperty("skupineProdajne")] public List<SkupinaDTO> SkupineProdajne { get; set; } = new();
    [JsonProperty("skupineNabavne")] public List<SkupinaDTO> SkupineNabavne { get; set; } = new();
    [JsonProperty("enoteMere")] public List<EnotaMereDTO> EnoteMere { get; set; } = new();
    [JsonProperty("artikli")] public List<Artikel> Artikli { get; set; } = new();
    [JsonProperty("cenovneSkupine")] public List<CenovnaSkupinaDTO> CenovneSkupine { get; set; } = new();
    [JsonProperty("ceniki")] public List<CenikDTO> Ceniki { get; set; } = new();
    [JsonProperty("happyHours")] public List<HappyHourDTO> HappyHours { get; set; } = new();
    [JsonProperty("naciniPlacila")] public List<NacinPlacilaDTO> NaciniPlacila { get; set; } = new();
    [JsonProperty("stranke")] public List<StrankaDTO> Stranke { get; set; } = new();
    [JsonProperty("proizvodnaMesta")] public List<ProizvodnoMestoDTO> ProizvodnaMesta { get; set; } = new();
    [JsonProperty("artikelProizvodnaMesta")] public List<ArtikelProizvodnoMestoDTO> ArtikelProizvodnaMesta { get; set; } = new();
    [JsonProperty("kdsZasloni")] public List<KdsZaslonDTO> KdsZasloni { get; set; } = new();
    [JsonProperty("tiskalniki")] public List<TiskalnikDTO> Tiskalniki { get; set; } = new();
    [JsonProperty("proizvodnaMestaTiskalniki")] public List<ProizvodnoMestoTiskalnikDTO> ProizvodnaMestaTiskalniki { get; set; } = new();
    [JsonProperty("prostori")] public List<ProstorDTO> Prostori { get; set; } = new();
    [JsonProperty("skladisca")] public List<SkladisceDTO> Skladisca { get; set; } = new();
    [JsonProperty("dobavitelji")] public List<DobaviteljDTO> Dobavitelji { get; set; } = new();
    [JsonProperty("zaloga")] public List<Gibanje> Zaloga { get; set; } = new();
    [JsonProperty("furs")] public FursSlovenijaSyncResponse Furs { get; set; } = new();

    // Nastane med delom
    [JsonProperty("posRacuni")] public List<PosRacun> PosRacuni { get; set; } = new();
    [JsonProperty("narocila")] public List<NarociloDTO> Narocila { get; set; } = new();
    [JsonProperty("kdsObvestila")] public List<KdsObvestiloDTO> KdsObvestila { get; set; } = new();
    [JsonProperty("predracuni")] public List<PredracunDTO> Predracuni { get; set; } = new();
    [JsonProperty("prevzemi")] public List<Prevzem> Prevzemi { get; set; } = new();
    [JsonProperty("inventure")] public List<Inventura> Inventure { get; set; } = new();
    [JsonProperty("normativi")] public List<Normativ> Normativi { get; set; } = new();
    [JsonProperty("zakljucki")] public List<CreateZakljucekDto> Zakljucki { get; set; } = new();

    public static Podatki Nalozi(string pot) => JsonConvert.DeserializeObject<Podatki>(File.ReadAllText(pot))!;
}

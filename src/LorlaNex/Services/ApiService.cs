/*
 * Wraps a REST backend behind typed async calls. The plain classes use JsonProperty attributes to
 * fix the camelCase keys that Newtonsoft.Json writes and reads. ApiPoti holds each route as a
 * template, and Poizvedba appends a query string built only from the non-null parameters. Every
 * request in ApiService goes through SendAsync, which resolves the route against the stored base
 * URL, adds the stored bearer token and folds the outcome into an ApiResponse. SetBaseUrl must run
 * before the first request; login and token refresh replace the stored token, and logout clears
 * it. The Delete calls, unlike the others, turn a failed response into an exception.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace LorlaNex.Services
{
    /// <summary>
    /// Element of the list GetProstoreAsync returns. Only these three keys are read from each JSON
    /// object; under Newtonsoft's default settings, any other keys in the response are ignored.
    /// </summary>
    public class ProstorDTO
    {
        [JsonProperty("prostorID")]
        public int ProstorID { get; set; }
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
        [JsonProperty("tipProstora")]
        public string? TipProstora { get; set; }
    }

    /// <summary>
    /// Read as a list by GetNormativeByArtikelAsync and as a single object by CreateNormativAsync
    /// and UpdateNormativAsync.
    /// </summary>
    public class NormativDTO
    {
        [JsonProperty("normativID")]
        public int NormativID { get; set; }
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
        [JsonProperty("artikelID")]
        public int ArtikelID { get; set; }
    }

    /// <summary>
    /// POST body for CreateNormativAsync. The whole object is serialized, so the three decimals go
    /// out as 0 when unset. Unset strings and an unset Postavke list go out as JSON null, not as
    /// empty values.
    /// </summary>
    public class CreateNormativDto
    {
        [JsonProperty("artikelID")]
        public int ArtikelID { get; set; }
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
        [JsonProperty("kolicinaKonca")]
        public decimal KolicinaKonca { get; set; }
        [JsonProperty("strosekDela")]
        public decimal StrosekDela { get; set; }
        [JsonProperty("strosekRezije")]
        public decimal StrosekRezije { get; set; }
        [JsonProperty("opomba")]
        public string? Opomba { get; set; }
        /// <summary>
        /// Each element becomes an object with artikelID and kolicina, written in list order.
        /// </summary>
        [JsonProperty("postavke")]
        public List<CreateNormativPostavkaDto>? Postavke { get; set; }
    }

    public class CreateNormativPostavkaDto
    {
        [JsonProperty("artikelID")]
        public int ArtikelID { get; set; }
        [JsonProperty("kolicina")]
        public decimal Kolicina { get; set; }
    }

    /// <summary>
    /// PUT body for UpdateNormativAsync. It has no artikelID key, so the route id alone picks the
    /// record.
    /// </summary>
    public class UpdateNormativDto
    {
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
        [JsonProperty("kolicinaKonca")]
        public decimal KolicinaKonca { get; set; }
        [JsonProperty("strosekDela")]
        public decimal StrosekDela { get; set; }
        [JsonProperty("strosekRezije")]
        public decimal StrosekRezije { get; set; }
        /// <summary>
        /// A plain bool with no initializer, so a caller that builds this object without setting it
        /// sends "aktivno": false.
        /// </summary>
        [JsonProperty("aktivno")]
        public bool Aktivno { get; set; }
    }

    /// <summary>
    /// Read by GetDashboardAsync. A key missing from the response leaves its field at 0, so 0 alone
    /// does not show the server sent a zero.
    /// </summary>
    public class DashboardDTO
    {
        [JsonProperty("dnevniPromet")]
        public decimal DnevniPromet { get; set; }
        [JsonProperty("steviloRacunov")]
        public int SteviloRacunov { get; set; }
        [JsonProperty("povprecniRacun")]
        public decimal PovprecniRacun { get; set; }
    }

    /// <summary>
    /// Single object read by GetDnevnoPorociloAsync.
    /// </summary>
    public class DnevnoPorociloDTO
    {
        /// <summary>
        /// Newtonsoft parses the JSON date string into a DateTime; a missing key leaves
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("datum")]
        public DateTime Datum { get; set; }
        [JsonProperty("promet")]
        public decimal Promet { get; set; }
        [JsonProperty("ddv")]
        public decimal DDV { get; set; }
    }

    /// <summary>
    /// Element of the list GetPrometAsync returns, one entry per returned date.
    /// </summary>
    public class PrometDTO
    {
        [JsonProperty("datum")]
        public DateTime Datum { get; set; }
        [JsonProperty("promet")]
        public decimal Promet { get; set; }
    }

    /// <summary>
    /// Element of the list GetStatistikaStrankAsync returns.
    /// </summary>
    public class StrankaStatistikaDTO
    {
        [JsonProperty("strankaID")]
        public int StrankaID { get; set; }
        [JsonProperty("ime")]
        public string? Ime { get; set; }
        [JsonProperty("steviloNakupov")]
        public int SteviloNakupov { get; set; }
        [JsonProperty("skupniZnesek")]
        public decimal SkupniZnesek { get; set; }
    }

    /// <summary>
    /// Read by the Poslovalnice calls, as a list and as a single object.
    /// </summary>
    public class PoslovalnicaDTO
    {
        [JsonProperty("poslovalnicaID")]
        public int PoslovalnicaID { get; set; }
        [JsonProperty("sifraPoslovalnice")]
        public string? SifraPoslovalnice { get; set; }
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
        /// <summary>
        /// Starts as true, so a response that omits "aktivno" leaves the object marked active. An
        /// explicit false in the JSON overwrites it.
        /// </summary>
        [JsonProperty("aktivno")]
        public bool Aktivno { get; set; } = true;
    }

    /// <summary>
    /// POST body for CreatePoslovalnicaAsync. Unset strings are written as JSON null and JeGlavna
    /// as false.
    /// </summary>
    public class CreatePoslovalnicaDto
    {
        [JsonProperty("sifraPoslovalnice")]
        public string? SifraPoslovalnice { get; set; }
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
        [JsonProperty("naslov")]
        public string? Naslov { get; set; }
        [JsonProperty("posta")]
        public string? Posta { get; set; }
        [JsonProperty("kraj")]
        public string? Kraj { get; set; }
        [JsonProperty("telefon")]
        public string? Telefon { get; set; }
        [JsonProperty("email")]
        public string? Email { get; set; }
        [JsonProperty("davcnaStevilka")]
        public string? DavcnaStevilka { get; set; }
        [JsonProperty("trr")]
        public string? Trr { get; set; }
        [JsonProperty("jeGlavna")]
        public bool JeGlavna { get; set; }
    }

    /// <summary>
    /// PUT body for UpdatePoslovalnicaAsync. It carries no sifraPoslovalnice key, unlike the create
    /// body.
    /// </summary>
    public class UpdatePoslovalnicaDto
    {
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
        [JsonProperty("naslov")]
        public string? Naslov { get; set; }
        [JsonProperty("posta")]
        public string? Posta { get; set; }
        [JsonProperty("kraj")]
        public string? Kraj { get; set; }
        [JsonProperty("telefon")]
        public string? Telefon { get; set; }
        [JsonProperty("email")]
        public string? Email { get; set; }
        [JsonProperty("davcnaStevilka")]
        public string? DavcnaStevilka { get; set; }
        [JsonProperty("trr")]
        public string? Trr { get; set; }
        /// <summary>
        /// Always serialized, so an update built without setting it sends "aktivno": false.
        /// </summary>
        [JsonProperty("aktivno")]
        public bool Aktivno { get; set; }
    }

    /// <summary>
    /// Element of the list GetPredracuniAsync returns. CreatePredracunAsync and
    /// ConvertPredracunAsync return an untyped object instead.
    /// </summary>
    public class PredracunDTO
    {
        [JsonProperty("predracunID")]
        public int PredracunID { get; set; }
        [JsonProperty("stevilkaPredracuna")]
        public string? StevilkaPredracuna { get; set; }
        [JsonProperty("status")]
        public string? Status { get; set; }
    }

    /// <summary>
    /// Returned by GetPrevzemiAsync as a list and by GetPrevzemAsync and CreatePrevzemAsync as a
    /// single object.
    /// </summary>
    public class PrevzemDTO
    {
        [JsonProperty("prevzemID")]
        public int PrevzemID { get; set; }
        [JsonProperty("stevilkaDokumenta")]
        public string? StevilkaDokumenta { get; set; }
        [JsonProperty("status")]
        public string? Status { get; set; }
    }

    /// <summary>
    /// POST body for CreatePrevzemAsync.
    /// </summary>
    public class CreatePrevzemDto
    {
        [JsonProperty("skladisceID")]
        public int SkladisceID { get; set; }
        /// <summary>
        /// Nullable, so leaving it unset writes "dobaviteljID": null rather than 0.
        /// </summary>
        [JsonProperty("dobaviteljID")]
        public int? DobaviteljID { get; set; }
        [JsonProperty("opomba")]
        public string? Opomba { get; set; }
        /// <summary>
        /// Each element is serialized with all seven of its keys, including nulls.
        /// </summary>
        [JsonProperty("postavke")]
        public List<CreatePrevzemPostavkaDto>? Postavke { get; set; }
    }

    /// <summary>
    /// One line of a CreatePrevzemDto. Decimals are written as plain JSON numbers, with no culture
    /// formatting.
    /// </summary>
    public class CreatePrevzemPostavkaDto
    {
        [JsonProperty("artikelID")]
        public int ArtikelID { get; set; }
        [JsonProperty("kolicina")]
        public decimal Kolicina { get; set; }
        [JsonProperty("nabavnaCena")]
        public decimal NabavnaCena { get; set; }
        [JsonProperty("stopnjaDDV")]
        public decimal StopnjaDDV { get; set; }
        [JsonProperty("serijskaStevilka")]
        public string? SerijskaStevilka { get; set; }
        [JsonProperty("lotNumber")]
        public string? LotNumber { get; set; }
        /// <summary>
        /// Null is written as JSON null. A value is written in Newtonsoft's default ISO 8601 date
        /// form.
        /// </summary>
        [JsonProperty("datumVeljavnosti")]
        public DateTime? DatumVeljavnosti { get; set; }
    }

    /// <summary>
    /// Returned by GetProizvodnaMestaTiskalnikiAsync and GetTiskalnikiByProizvodnoMestoAsync. Each
    /// object holds the two ids plus its own PovezavaID.
    /// </summary>
    public class ProizvodnoMestoTiskalnikDTO
    {
        [JsonProperty("povezavaID")]
        public int PovezavaID { get; set; }
        [JsonProperty("proizvodnoMestoID")]
        public int ProizvodnoMestoID { get; set; }
        [JsonProperty("tiskalnikID")]
        public int TiskalnikID { get; set; }
    }

    /// <summary>
    /// Element of the list GetEnoteMereAsync returns.
    /// </summary>
    public class EnotaMereDTO
    {
        [JsonProperty("enotaMereID")]
        public int EnotaMereID { get; set; }
        [JsonProperty("oznaka")]
        public string? Oznaka { get; set; }
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
    }

    /// <summary>
    /// Returned by the Skupine list and create calls for both nabavne and prodajne routes.
    /// </summary>
    public class SkupinaDTO
    {
        [JsonProperty("skupinaID")]
        public int SkupinaID { get; set; }
        [JsonProperty("sifra")]
        public string? Sifra { get; set; }
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
        [JsonProperty("opis")]
        public string? Opis { get; set; }
        /// <summary>
        /// Null when the JSON carries null or omits the key, which keeps it distinct from an id of
        /// 0.
        /// </summary>
        [JsonProperty("parentID")]
        public int? ParentID { get; set; }
        [JsonProperty("aktivno")]
        public bool Aktivno { get; set; }
    }

    /// <summary>
    /// One body type serves both CreateSkupinoNabavnoAsync and CreateSkupinoProdajnoAsync; only the
    /// route tells them apart.
    /// </summary>
    public class CreateSkupinaDto
    {
        [JsonProperty("sifra")]
        public string? Sifra { get; set; }
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
        [JsonProperty("opis")]
        public string? Opis { get; set; }
    }

    /// <summary>
    /// Returned by GetDobaviteljiAsync and CreateDobaviteljAsync.
    /// </summary>
    public class DobaviteljDTO
    {
        [JsonProperty("dobaviteljID")]
        public int DobaviteljID { get; set; }
        [JsonProperty("sifra")]
        public string? Sifra { get; set; }
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
    }

    /// <summary>
    /// POST body for CreateDobaviteljAsync. Every field is a nullable string, written as null when
    /// unset.
    /// </summary>
    public class CreateDobaviteljDto
    {
        [JsonProperty("sifra")]
        public string? Sifra { get; set; }
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
        [JsonProperty("davcnaStevilka")]
        public string? DavcnaStevilka { get; set; }
        [JsonProperty("naslov")]
        public string? Naslov { get; set; }
        [JsonProperty("posta")]
        public string? Posta { get; set; }
        [JsonProperty("kraj")]
        public string? Kraj { get; set; }
        [JsonProperty("telefon")]
        public string? Telefon { get; set; }
        [JsonProperty("email")]
        public string? Email { get; set; }
    }

    /// <summary>
    /// Returned by GetSkladiscaAsync and CreateSkladisceAsync.
    /// </summary>
    public class SkladisceDTO
    {
        [JsonProperty("skladisceID")]
        public int SkladisceID { get; set; }
        [JsonProperty("sifra")]
        public string? Sifra { get; set; }
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
        [JsonProperty("tipSkladisca")]
        public string? TipSkladisca { get; set; }
    }

    /// <summary>
    /// POST body for CreateSkladisceAsync.
    /// </summary>
    public class CreateSkladisceDto
    {
        /// <summary>
        /// Nullable, so no value gives "poslovalnicaID": null rather than 0.
        /// </summary>
        [JsonProperty("poslovalnicaID")]
        public int? PoslovalnicaID { get; set; }
        [JsonProperty("sifra")]
        public string? Sifra { get; set; }
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
        [JsonProperty("tipSkladisca")]
        public string? TipSkladisca { get; set; }
    }

    /// <summary>
    /// Read as a list by GetZalogaBySkladisceAsync and as a single object by GetZalogaArtiklaAsync
    /// and GetZalogaSkladisceArtiklaAsync.
    /// </summary>
    public class ZalogaInfo
    {
        [JsonProperty("artikelID")]
        public int ArtikelID { get; set; }
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
        [JsonProperty("ean")]
        public string? EAN { get; set; }
        /// <summary>
        /// These are keys separate from naziv and ean. Each property is filled only from its own
        /// key, so whichever pair the response carries is filled and the other stays null.
        /// </summary>
        [JsonProperty("artikelNaziv")]
        public string? ArtikelNaziv { get; set; }
        [JsonProperty("artikelEAN")]
        public string? ArtikelEAN { get; set; }
        [JsonProperty("kolicinaNaZalogi")]
        public decimal KolicinaNaZalogi { get; set; }
        [JsonProperty("razpolozljivaKolicina")]
        public decimal RazpolozljivaKolicina { get; set; }
        /// <summary>
        /// Nullable, so an absent or null key stays null and is not confused with a 0 value.
        /// </summary>
        [JsonProperty("minZaloga")]
        public decimal? MinZaloga { get; set; }
        [JsonProperty("optimalnaZaloga")]
        public decimal? OptimalnaZaloga { get; set; }
    }

    /// <summary>
    /// Element of the list GetFifoZalogaAsync returns.
    /// </summary>
    public class FifoZalogaDTO
    {
        [JsonProperty("zalogaFIFOID")]
        public int ZalogaFIFOID { get; set; }
        [JsonProperty("artikelID")]
        public int ArtikelID { get; set; }
        [JsonProperty("kolicina")]
        public decimal Kolicina { get; set; }
        [JsonProperty("nabavnaCena")]
        public decimal NabavnaCena { get; set; }
    }

    /// <summary>
    /// Element of the list GetGibanjeZalogeAsync returns.
    /// </summary>
    public class GibanjeZalogeDTO
    {
        [JsonProperty("gibanjeID")]
        public int GibanjeID { get; set; }
        [JsonProperty("artikelID")]
        public int ArtikelID { get; set; }
        [JsonProperty("kolicina")]
        public decimal Kolicina { get; set; }
        [JsonProperty("tipGibanja")]
        public string? TipGibanja { get; set; }
        [JsonProperty("datumGibanja")]
        public DateTime DatumGibanja { get; set; }
    }

    /// <summary>
    /// Returned by GetTiskalnikiAsync as a list and by GetTiskalnikAsync as a single object.
    /// </summary>
    public class TiskalnikDTO
    {
        [JsonProperty("tiskalnikID")]
        public int TiskalnikID { get; set; }
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
        [JsonProperty("tipTiskalnika")]
        public string? TipTiskalnika { get; set; }
        [JsonProperty("ipNaslov")]
        public string? IpNaslov { get; set; }
        /// <summary>
        /// Nullable, so an absent key stays null rather than 0.
        /// </summary>
        [JsonProperty("port")]
        public int? Port { get; set; }
        [JsonProperty("usbPort")]
        public string? UsbPort { get; set; }
        /// <summary>
        /// Starts as true, so it reads as active unless the JSON says false.
        /// </summary>
        [JsonProperty("jeAktiven")]
        public bool JeAktiven { get; set; } = true;
    }

    /// <summary>
    /// Returned by GetUporabnikiAsync and by the create and update calls.
    /// </summary>
    public class UporabnikDTO
    {
        [JsonProperty("uporabnikID")]
        public int UporabnikID { get; set; }
        [JsonProperty("ime")]
        public string? Ime { get; set; }
        [JsonProperty("priimek")]
        public string? Priimek { get; set; }
        [JsonProperty("email")]
        public string? Email { get; set; }
        [JsonProperty("vloga")]
        public string? Vloga { get; set; }
    }

    /// <summary>
    /// Body for both CreateUporabnikAsync and UpdateUporabnikAsync.
    /// </summary>
    public class CreateUporabnikDto
    {
        [JsonProperty("ime")]
        public string? Ime { get; set; }
        [JsonProperty("priimek")]
        public string? Priimek { get; set; }
        [JsonProperty("email")]
        public string? Email { get; set; }
        /// <summary>
        /// Sent as a plain JSON string in the body. On update it is still serialized, as null when
        /// unset.
        /// </summary>
        [JsonProperty("geslo")]
        public string? Geslo { get; set; }
        [JsonProperty("vloga")]
        public string? Vloga { get; set; }
        [JsonProperty("telefon")]
        public string? Telefon { get; set; }
    }

    /// <summary>
    /// Single object read by GetRacunInfoAsync.
    /// </summary>
    public class RacunInfo
    {
        [JsonProperty("racunID")]
        public int RacunID { get; set; }
        [JsonProperty("nazivPodjetja")]
        public string? NazivPodjetja { get; set; }
        [JsonProperty("davcnaStevilka")]
        public string? DavcnaStevilka { get; set; }
        [JsonProperty("naslov")]
        public string? Naslov { get; set; }
        [JsonProperty("posta")]
        public string? Posta { get; set; }
        [JsonProperty("kraj")]
        public string? Kraj { get; set; }
        [JsonProperty("drzava")]
        public string? Drzava { get; set; }
        [JsonProperty("telefon")]
        public string? Telefon { get; set; }
        [JsonProperty("email")]
        public string? Email { get; set; }
    }

    /// <summary>
    /// Element of the list GetStevilcenjeNastavitveAsync returns.
    /// </summary>
    public class StevilcenjeNastavitevDTO
    {
        [JsonProperty("nastavitevID")]
        public int NastavitevID { get; set; }
        [JsonProperty("racunID")]
        public int RacunID { get; set; }
        [JsonProperty("poslovalnicaID")]
        public int PoslovalnicaID { get; set; }
        /// <summary>
        /// Nullable, so null marks an entry whose JSON had no blagajnaID or a null one.
        /// </summary>
        [JsonProperty("blagajnaID")]
        public int? BlagajnaID { get; set; }
        [JsonProperty("tipStevilcenja")]
        public string? TipStevilcenja { get; set; }
        [JsonProperty("prefix")]
        public string? Prefix { get; set; }
        [JsonProperty("format")]
        public string? Format { get; set; }
        [JsonProperty("separator")]
        public string? Separator { get; set; }
        [JsonProperty("zacetnaStevilka")]
        public int ZacetnaStevilka { get; set; }
        [JsonProperty("trenutnaStevilka")]
        public int TrenutnaStevilka { get; set; }
        [JsonProperty("leto")]
        public int Leto { get; set; }
        [JsonProperty("resetirajLetno")]
        public bool ResetirajLetno { get; set; }
        [JsonProperty("aktivno")]
        public bool Aktivno { get; set; }
    }

    /// <summary>
    /// POST body for CreateZakljucekAsync. The whole object is serialized, so unset ints and
    /// decimals go out as 0, and unset strings, the nested object and the lists go out as null.
    /// </summary>
    public class CreateZakljucekDto
    {
        [JsonProperty("racunID")]
        public int RacunID { get; set; }
        [JsonProperty("poslovalnicaID")]
        public int PoslovalnicaID { get; set; }
        [JsonProperty("blagajnaID")]
        public int BlagajnaID { get; set; }
        [JsonProperty("uporabnikID")]
        public int UporabnikID { get; set; }
        [JsonProperty("zakljucekID")]
        public int ZakljucekID { get; set; }
        [JsonProperty("zaporednaStevilka")]
        public int ZaporednaStevilka { get; set; }
        /// <summary>
        /// Not nullable, so an unset value is serialized as DateTime.MinValue rather than omitted.
        /// </summary>
        [JsonProperty("datumZakljucka")]
        public DateTime DatumZakljucka { get; set; }
        [JsonProperty("racunOd")]
        public string? RacunOd { get; set; }
        [JsonProperty("racunDo")]
        public string? RacunDo { get; set; }
        [JsonProperty("racunOdID")]
        public int? RacunOdID { get; set; }
        [JsonProperty("racunDoID")]
        public int? RacunDoID { get; set; }
        [JsonProperty("skupniPrometBruto")]
        public decimal SkupniPrometBruto { get; set; }
        [JsonProperty("skupniPrometNeto")]
        public decimal SkupniPrometNeto { get; set; }
        [JsonProperty("skupniDDV")]
        public decimal SkupniDDV { get; set; }
        [JsonProperty("skupniPopust")]
        public decimal SkupniPopust { get; set; }
        /// <summary>
        /// Nullable, so an unset value is written as JSON null rather than 0.
        /// </summary>
        [JsonProperty("zacetnoStanjeGotovine")]
        public decimal? ZacetnoStanjeGotovine { get; set; }
        [JsonProperty("koncnoStanjeGotovine")]
        public decimal? KoncnoStanjeGotovine { get; set; }
        [JsonProperty("steviloRacunov")]
        public int SteviloRacunov { get; set; }
        [JsonProperty("steviloStornacij")]
        public int SteviloStornacij { get; set; }
        [JsonProperty("status")]
        public string? Status { get; set; }
        [JsonProperty("opomba")]
        public string? Opomba { get; set; }
        /// <summary>
        /// A single nested object, not a list. It is serialized with all nine of its keys.
        /// </summary>
        [JsonProperty("ddvSpecifikacija")]
        public ZakljucekDDVSpecDto? DdvSpecifikacija { get; set; }
        [JsonProperty("naciniPlacil")]
        public List<ZakljucekNaciniPlacilDto>? NaciniPlacil { get; set; }
        [JsonProperty("natakarji")]
        public List<ZakljucekNatakarjiDto>? Natakarji { get; set; }
    }

    public class ZakljucekDDVSpecDto
    {
        /// <summary>
        /// Newtonsoft writes each key with exactly the casing shown, including the "ddV" prefix.
        /// When reading, it also accepts keys that differ only in case.
        /// </summary>
        [JsonProperty("osnova22")]
        public decimal Osnova22 { get; set; }
        [JsonProperty("ddV22")]
        public decimal DDV22 { get; set; }
        [JsonProperty("skupaj22")]
        public decimal Skupaj22 { get; set; }
        [JsonProperty("osnova95")]
        public decimal Osnova95 { get; set; }
        [JsonProperty("ddV95")]
        public decimal DDV95 { get; set; }
        [JsonProperty("skupaj95")]
        public decimal Skupaj95 { get; set; }
        [JsonProperty("skupajOsnova")]
        public decimal SkupajOsnova { get; set; }
        [JsonProperty("skupajDDV")]
        public decimal SkupajDDV { get; set; }
        [JsonProperty("skupajBruto")]
        public decimal SkupajBruto { get; set; }
    }

    /// <summary>
    /// One entry of CreateZakljucekDto.NaciniPlacil. It uses the same paired base and tax fields as
    /// ZakljucekDDVSpecDto, plus a count.
    /// </summary>
    public class ZakljucekNaciniPlacilDto
    {
        [JsonProperty("nacinPlacilaID")]
        public int NacinPlacilaID { get; set; }
        [JsonProperty("nazivNacinaPlacila")]
        public string? NazivNacinaPlacila { get; set; }
        [JsonProperty("prometBruto")]
        public decimal PrometBruto { get; set; }
        [JsonProperty("prometNeto")]
        public decimal PrometNeto { get; set; }
        [JsonProperty("ddv")]
        public decimal DDV { get; set; }
        [JsonProperty("osnova22")]
        public decimal Osnova22 { get; set; }
        [JsonProperty("ddV22")]
        public decimal DDV22 { get; set; }
        [JsonProperty("osnova95")]
        public decimal Osnova95 { get; set; }
        [JsonProperty("ddV95")]
        public decimal DDV95 { get; set; }
        [JsonProperty("steviloTransakcij")]
        public int SteviloTransakcij { get; set; }
    }

    // ==================== ZAHTEVKI BREZ LASTNEGA DTO ====================

    public class LoginRequest
    {
        /// <summary>
        /// LoginAsync's body becomes {"email":...,"geslo":...,"poslovalnicaID":...}. With no
        /// poslovalnicaId, the last key is written as null.
        /// </summary>
        [JsonProperty("email")] public string? Email { get; set; }
        [JsonProperty("geslo")] public string? Geslo { get; set; }
        [JsonProperty("poslovalnicaID")] public int? PoslovalnicaID { get; set; }
    }

    public class RefreshTokenRequest
    {
        /// <summary>
        /// RefreshTokenAsync sends the token only inside this body.
        /// </summary>
        [JsonProperty("refreshToken")] public string? RefreshToken { get; set; }
    }

    public class StatusRequest
    {
        /// <summary>
        /// Shared by UpdatePosRacunStatusAsync and UpdateNarociloStatusAsync, which send {"status":
        /// value}.
        /// </summary>
        [JsonProperty("status")] public string? Status { get; set; }
    }

    public class PinRequest
    {
        /// <summary>
        /// Lets PreveriPinAsync send the PIN in the JSON body instead of the URL.
        /// </summary>
        [JsonProperty("pin")] public string? Pin { get; set; }
    }

    public class StanjeBlagajneRequest
    {
        /// <summary>
        /// One body type for both opening and closing a blagajna; only the route differs.
        /// </summary>
        [JsonProperty("znesek")] public decimal Znesek { get; set; }
    }

    // ==================== REST POTI ====================

    /// <summary>
    /// Vse REST poti backoffice API-ja na enem mestu: ApiService jih kliče, strežnik (stubs/Backoffice) jih streže.
    /// Parametri poti so v obliki ASP.NET predlog ({id:int}); ApiPoti.Pot jih zamenja z vrednostmi po vrsti.
    /// </summary>
    public static class ApiPoti
    {
        /// <summary>
        /// Every route is relative and has no leading slash. It is resolved against a base ending
        /// in "/", so a base with its own path keeps it; a leading "/" would replace the base's
        /// path instead.
        /// </summary>
        public const string Zdravje = "api/health";
        public const string Prijava = "api/Auth/login";
        public const string Registracija = "api/Auth/register";
        public const string OsvezitevTokena = "api/Auth/refresh";
        public const string TrenutniUporabnik = "api/Auth/me";
        public const string Odjava = "api/Auth/logout";

        public const string Artikli = "api/Artikli";
        /// <summary>
        /// Pot swaps the whole brace group, constraint text included. With 42,
        /// "api/Artikli/{id:int}" becomes "api/Artikli/42"; the ":int" part is never checked here.
        /// </summary>
        public const string Artikel = "api/Artikli/{id:int}";
        public const string IskanjeArtiklov = "api/Artikli/iskanje";

        /// <summary>
        /// Pot ignores placeholder names and uses only their order, so the name inside the braces
        /// is just a label.
        /// </summary>
        public const string BlagajnePoslovalnice = "api/Poslovalnice/{poslovalnicaId:int}/Blagajne";
        public const string Blagajne = "api/Blagajne";
        public const string OdpriBlagajno = "api/Blagajne/{id:int}/odpri";
        public const string ZakljuciBlagajno = "api/Blagajne/{id:int}/zakljuci";

        public const string BlagajniskiRacuni = "api/BlagajniskiRacuni";
        public const string BlagajniskiRacun = "api/BlagajniskiRacuni/{id:int}";
        public const string PosRacuni = "api/PosRacuni";
        public const string PosRacun = "api/PosRacuni/{id:int}";
        public const string PosRacunDetail = "api/PosRacuni/{id:int}/detail";
        public const string PosRacunStatus = "api/PosRacuni/{id:int}/status";

        public const string NaciniPlacil = "api/NaciniPlacila";
        public const string NacinPlacila = "api/NaciniPlacila/{id:int}";
        /// <summary>
        /// This placeholder has no constraint. Pot escapes the value, so a code such as "A/B"
        /// becomes "A%2FB" and stays one path segment.
        /// </summary>
        public const string NacinPlacilaSifra = "api/NaciniPlacila/sifra/{sifra}";
        public const string AktivniNaciniPlacil = "api/NaciniPlacila/aktivni";
        public const string GotovinaNaciniPlacil = "api/NaciniPlacila/gotovina";
        public const string KarticaNaciniPlacil = "api/NaciniPlacila/kartica";

        public const string Stranke = "api/Stranke";
        public const string Stranka = "api/Stranke/{id:int}";
        public const string CenovneSkupine = "api/CenovneSkupine";
        public const string Ceniki = "api/Ceniki";
        public const string HappyHours = "api/HappyHours";

        public const string Delavci = "api/Delavci";
        public const string Delavec = "api/Delavci/{id:int}";
        public const string PreveriPin = "api/Delavci/preveri-pin";

        public const string Inventure = "api/Inventure";
        public const string Inventura = "api/Inventure/{id:int}";
        /// <summary>
        /// The id here belongs to a postavka, not to the inventura that PotrdiInventuro takes.
        /// </summary>
        public const string PopisArtikla = "api/Inventure/postavke/{postavkaId:int}/popis";
        public const string PotrdiInventuro = "api/Inventure/{id:int}/potrdi";

        public const string KdsZasloni = "api/KdsZasloni";
        public const string KdsZaslon = "api/KdsZasloni/{id:int}";
        public const string KdsZasloniProizvodnegaMesta = "api/ProizvodnaMesta/{proizvodnoMestoId:int}/KdsZasloni";
        public const string ProizvodnaMesta = "api/ProizvodnaMesta";

        public const string Narocila = "api/Narocila";
        public const string AktivnaNarocila = "api/Narocila/aktivna";
        public const string Narocilo = "api/Narocila/{id:int}";
        /// <summary>
        /// Two placeholders, filled in order: poslovalnicaId first, then stevilka.
        /// </summary>
        public const string NarociloPoStevilki = "api/Poslovalnice/{poslovalnicaId:int}/Narocila/{stevilka}";
        public const string PostavkaPripravljena = "api/Narocila/postavke/{postavkaId:int}/pripravljena";
        public const string PostreziNarocilo = "api/Narocila/{id:int}/postrezi";
        public const string NarociloStatus = "api/Narocila/{id:int}/status";

        public const string Prostori = "api/Prostori";
        public const string KdsObvestila = "api/KdsObvestila";

        /// <summary>
        /// Takes an artikel id, while Normativ and NormativCena below take a normativ id.
        /// </summary>
        public const string NormativiArtikla = "api/Artikli/{artikelId:int}/Normativi";
        public const string Normativi = "api/Normativi";
        public const string Normativ = "api/Normativi/{id:int}";
        public const string NormativPostavka = "api/Normativi/postavke/{id:int}";
        public const string NormativCena = "api/Normativi/{id:int}/cena";

        public const string Dashboard = "api/Statistika/dashboard";
        public const string DnevnoPorocilo = "api/Statistika/dnevno";
        public const string Promet = "api/Statistika/promet";
        public const string TopArtikli = "api/Statistika/top-artikli";
        public const string StatistikaStrank = "api/Statistika/stranke";

        public const string Poslovalnice = "api/Poslovalnice";
        public const string Poslovalnica = "api/Poslovalnice/{id:int}";

        public const string Predracuni = "api/Predracuni";
        public const string PretvoriPredracun = "api/Predracuni/{id:int}/pretvori";

        public const string Prevzemi = "api/Prevzemi";
        public const string Prevzem = "api/Prevzemi/{id:int}";
        public const string StornirajPrevzem = "api/Prevzemi/{id:int}/storniraj";

        public const string ProizvodnaMestaTiskalniki = "api/ProizvodnaMestaTiskalniki";
        public const string TiskalnikiProizvodnegaMesta = "api/ProizvodnaMesta/{proizvodnoMestoId:int}/Tiskalniki";
        public const string Tiskalniki = "api/Tiskalniki";
        public const string Tiskalnik = "api/Tiskalniki/{id:int}";

        public const string EnoteMere = "api/EnoteMere";
        /// <summary>
        /// The same route serves GetSkupineNabavneAsync's GET and CreateSkupinoNabavnoAsync's POST;
        /// SkupineProdajne is used the same way.
        /// </summary>
        public const string SkupineNabavne = "api/Skupine/nabavne";
        public const string SkupineProdajne = "api/Skupine/prodajne";
        public const string SkupineProdajneHierarhija = "api/Skupine/prodajne/hierarhija";
        public const string SkupineProdajneGlavne = "api/Skupine/prodajne/glavne";
        public const string SkupineProdajnePodskupine = "api/Skupine/prodajne/{parentId:int}/podskupine";

        public const string Dobavitelji = "api/Dobavitelji";
        public const string Skladisca = "api/Skladisca";
        public const string ZalogaSkladisca = "api/Skladisca/{skladisceId:int}/Zaloga";
        /// <summary>
        /// The order matters: skladisceId, then artikelId. Passing them swapped still builds a
        /// well-formed path, just for other ids.
        /// </summary>
        public const string ZalogaSkladisceArtikla = "api/Skladisca/{skladisceId:int}/Zaloga/{artikelId:int}";
        public const string ZalogaArtikla = "api/Zaloga/artikel/{artikelId:int}";
        public const string FifoZaloga = "api/Zaloga/fifo";
        public const string GibanjeZaloge = "api/Zaloga/gibanje/{artikelId:int}";

        public const string Uporabniki = "api/Uporabniki";
        public const string Uporabnik = "api/Uporabniki/{id:int}";

        public const string Zakljucki = "api/Zakljucki";
        public const string StevilcenjeNastavitve = "api/StevilcenjeNastavitve";
        /// <summary>
        /// Called with GET by SyncFiskalizacijaSlovenijaAsync, while the potrdi route below takes a
        /// POST.
        /// </summary>
        public const string FursSlovenijaSync = "api/Furs/slovenija/sync";
        public const string FursSlovenijaPotrdi = "api/Furs/slovenija/potrdi";
        public const string RacunInfo = "api/RacunInfo";
        /// <summary>
        /// Lives under api/Racuni and is filled with a racunId.
        /// </summary>
        public const string ArtikelProizvodnaMesta = "api/Racuni/{racunId:int}/ArtikelProizvodnaMesta";

        /// <summary>Zamenja parametre predloge ({...}) z vrednostmi po vrsti.</summary>
        public static string Pot(string predloga, params object[] vrednosti)
        {
            // The counter is captured by the lambda and advances once per match, so values pair
            // with placeholders from left to right. Pot(ZalogaSkladisceArtikla, 3, 17) gives
            // "api/Skladisca/3/Zaloga/17". Fewer values than placeholders throws
            // IndexOutOfRangeException, and extra values are ignored.
            var i = 0;
            // Each value is formatted with the invariant culture and then percent-escaped. So 2.5m
            // becomes "2.5" on any machine and "A 1" becomes "A%201"; a null value gives an empty
            // segment.
            return Regex.Replace(predloga, @"\{[^}]+\}",
                _ => Uri.EscapeDataString(Convert.ToString(vrednosti[i++], CultureInfo.InvariantCulture) ?? ""));
        }
    }

    // ==================== API SERVICE ====================

    /// <summary>
    /// HTTP odjemalec backoffice API-ja. Vsak klic vrne ApiResponse: napaka ali nedosegljiv strežnik
    /// je Success = false s sporočilom (IsOffline pri nedosegljivem strežniku), nikoli izjema.
    /// </summary>
    public class ApiService : IApiService
    {
        /// <summary>
        /// One client per service instance, reused for every request. Its 15-second Timeout shows
        /// up as TaskCanceledException, which SendAsync reports as offline.
        /// </summary>
        private readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(15) };
        /// <summary>
        /// Starts empty. Until SetBaseUrl runs, new Uri on it throws UriFormatException, and
        /// SendAsync's last catch returns that as an ErrorMessage.
        /// </summary>
        private string _baseUrl = "";
        /// <summary>
        /// Null or empty means requests go out without an Authorization header. SetAuthToken,
        /// LoginAsync and RefreshTokenAsync write it, LogoutAsync clears it, and each SendAsync
        /// reads it afresh.
        /// </summary>
        private string? _authToken;

        // URL in token nastavijo klicatelji (SetBaseUrl, SetAuthToken) pred klici; ni kaj pripraviti.
        public Task InitializeAsync() => Task.CompletedTask;

        /// <summary>
        /// Normalizes to exactly one trailing slash, so " …/pos// " becomes "…/pos/". The slash
        /// matters for relative resolution: …/pos/ plus api/health gives …/pos/api/health, while
        /// …/pos without it would drop the pos segment. Null becomes "/".
        /// </summary>
        public void SetBaseUrl(string url) => _baseUrl = (url ?? "").Trim().TrimEnd('/') + "/";

        /// <summary>
        /// Stores the value as given. Null or an empty string both stop the header from being sent,
        /// because SendAsync checks with IsNullOrEmpty.
        /// </summary>
        public void SetAuthToken(string token) => _authToken = token;

        // ── Jedro ─────────────────────────────────────────────────
        private async Task<ApiResponse<T>> SendAsync<T>(HttpMethod method, string pot, object? telo = null)
        {
            // Everything below runs inside this try, so network, timeout, URI and JSON failures
            // all come back as an ApiResponse. The catches run from most to least specific.
            try
            {
                // The route is resolved relative to the base; see SetBaseUrl for why the trailing
                // slash matters. The using declarations dispose the request and the response when
                // the method returns.
                using var request = new HttpRequestMessage(method, new Uri(new Uri(_baseUrl), pot));
                if (!string.IsNullOrEmpty(_authToken))
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _authToken);
                // Newtonsoft serializes the body, so the JsonProperty names apply. Get and Delete
                // pass no body and send no content at all.
                if (telo != null)
                    request.Content = new StringContent(JsonConvert.SerializeObject(telo), Encoding.UTF8, "application/json");

                // With the default completion option, the whole response body is buffered inside
                // this call, so the 15-second timeout also covers reading it.
                using var response = await _httpClient.SendAsync(request);
                // The body is read before the status check so that error bodies are available to
                // PreberiNapako.
                var vsebina = await response.Content.ReadAsStringAsync();
                // Any status outside 200–299 ends here with Success not set and no Data. The
                // message prefers the server's own text; otherwise it reads, for example, "Napaka
                // API-ja: 404 Not Found".
                if (!response.IsSuccessStatusCode)
                {
                    return new ApiResponse<T>
                    {
                        StatusCode = (int)response.StatusCode,
                        ErrorMessage = PreberiNapako(vsebina) ?? $"Napaka API-ja: {(int)response.StatusCode} {response.ReasonPhrase}"
                    };
                }

                // An empty or whitespace body, such as a 204 response, yields default(T): null for
                // classes and 0 for GetNormativCenaAsync's decimal. A body that does not parse as
                // T throws a JsonException, which the last catch turns into a plain error with
                // StatusCode unset.
                return new ApiResponse<T>
                {
                    Success = true,
                    StatusCode = (int)response.StatusCode,
                    Data = string.IsNullOrWhiteSpace(vsebina) ? default : JsonConvert.DeserializeObject<T>(vsebina)
                };
            }
            catch (HttpRequestException ex)
            {
                // A connection that cannot be made, such as an unresolvable host or a refused
                // connection, arrives here. The result is flagged IsOffline, so callers can tell
                // it from a server's error status.
                return new ApiResponse<T> { IsOffline = true, ErrorMessage = "Strežnik ni dosegljiv: " + ex.Message };
            }
            catch (TaskCanceledException)
            {
                // No cancellation token is passed in, so the only cancellation here comes from the
                // client's 15-second Timeout. It is also flagged IsOffline.
                return new ApiResponse<T> { IsOffline = true, ErrorMessage = "Strežnik se ni odzval v časovni omejitvi." };
            }
            catch (Exception ex)
            {
                // Catch-all for the rest, such as a UriFormatException from an unset base URL or a
                // JsonException from a body that does not match T. IsOffline stays unset here.
                return new ApiResponse<T> { ErrorMessage = ex.Message };
            }
        }

        /// <summary>
        /// For a JSON object body, returns its "message" value; that is null when the key is
        /// missing, which lets SendAsync fall back to the status text. A body that is not a JSON
        /// object (plain text, an array, empty) makes JObject.Parse throw JsonReaderException, a
        /// JsonException, so the raw text is returned, or null when blank. For example,
        /// {"message":"x"} gives "x".
        /// </summary>
        private static string? PreberiNapako(string vsebina)
        {
            try { return Newtonsoft.Json.Linq.JObject.Parse(vsebina).Value<string>("message"); }
            catch (JsonException) { return string.IsNullOrWhiteSpace(vsebina) ? null : vsebina; }
        }

        /// <summary>
        /// Builds a query string and drops every pair whose value is null, so optional filters
        /// simply vanish. ("skladisceId", 3), ("artikelId", null) gives "?skladisceId=3"; all nulls
        /// return the path unchanged, with no "?". Names are inserted raw and only values are
        /// escaped. Non-nullable ints, such as lastId and top, are always sent, 0 included, and an
        /// empty string is sent as "name=".
        /// </summary>
        private static string Poizvedba(string pot, params (string Ime, object? Vrednost)[] parametri)
        {
            // A DateTime? argument boxes to DateTime and so takes the first branch. The invariant
            // "s" pattern gives yyyy-MM-ddTHH:mm:ss, with no offset and no fractional seconds, so
            // local and UTC values look alike; escaping then turns each ":" into %3A. Other values
            // use invariant formatting, for example 2.5m as "2.5".
            var deli = parametri.Where(p => p.Vrednost != null).Select(p => p.Ime + "=" + Uri.EscapeDataString(
                p.Vrednost is DateTime d ? d.ToString("s", CultureInfo.InvariantCulture) : Convert.ToString(p.Vrednost, CultureInfo.InvariantCulture) ?? ""));
            var niz = string.Join("&", deli);
            return niz.Length == 0 ? pot : pot + "?" + niz;
        }

        /// <summary>
        /// Get sends no body, so no Content-Type header goes out on GET requests.
        /// </summary>
        private Task<ApiResponse<T>> Get<T>(string pot) => SendAsync<T>(HttpMethod.Get, pot);
        /// <summary>
        /// A null body is replaced with an empty anonymous object. Every POST therefore carries
        /// "{}" as JSON, even for actions that need no data, such as PotrdiInventuroAsync and
        /// PostreziNarociloAsync.
        /// </summary>
        private Task<ApiResponse<T>> Post<T>(string pot, object? telo = null) => SendAsync<T>(HttpMethod.Post, pot, telo ?? new { });
        /// <summary>
        /// Passes its body straight through to SendAsync.
        /// </summary>
        private Task<ApiResponse<T>> Put<T>(string pot, object telo) => SendAsync<T>(HttpMethod.Put, pot, telo);
        /// <summary>
        /// Unlike the other helpers, this turns a failed response into an HttpRequestException that
        /// carries ErrorMessage, including the offline and timeout cases. Callers of each
        /// Delete…Async method get no ApiResponse and have to catch. Any response body is read as
        /// an object and discarded.
        /// </summary>
        private async Task Delete(string pot)
        {
            var odziv = await SendAsync<object>(HttpMethod.Delete, pot);
            if (!odziv.Success) throw new HttpRequestException(odziv.ErrorMessage);
        }

        // ── Avtentifikacija ───────────────────────────────────────
        public async Task<ApiResponse<LoginResponse>> LoginAsync(string email, string password, int? poslovalnicaId = null)
        {
            var result = await Post<LoginResponse>(ApiPoti.Prijava, new LoginRequest { Email = email, Geslo = password, PoslovalnicaID = poslovalnicaId });
            // The token is stored only on success with a non-empty token, so a failed login keeps
            // whatever token was set before. Later requests then carry the new token with no
            // SetAuthToken call.
            if (result.Success && !string.IsNullOrEmpty(result.Data?.Token))
                _authToken = result.Data.Token;
            return result;
        }

        /// <summary>
        /// Leaves the stored token untouched, whatever the response contains.
        /// </summary>
        public Task<ApiResponse<RegisterResponse>> RegisterAsync(RegisterRequest request) => Post<RegisterResponse>(ApiPoti.Registracija, request);

        public async Task<ApiResponse<TokenRefreshResponse>> RefreshTokenAsync(string refreshToken)
        {
            var result = await Post<TokenRefreshResponse>(ApiPoti.OsvezitevTokena, new RefreshTokenRequest { RefreshToken = refreshToken });
            // The same rule as in LoginAsync: the stored token changes only on success with a
            // non-empty token. Only Token is kept here; anything else in the response is left for
            // the caller.
            if (result.Success && !string.IsNullOrEmpty(result.Data?.Token))
                _authToken = result.Data.Token;
            return result;
        }

        /// <summary>
        /// Relies on the stored bearer token; with none set, the request goes out without an
        /// Authorization header.
        /// </summary>
        public Task<ApiResponse<UporabnikInfo>> GetCurrentUserAsync() => Get<UporabnikInfo>(ApiPoti.TrenutniUporabnik);

        public async Task LogoutAsync()
        {
            // The logout call goes first, so it still carries the token. Its result is ignored,
            // and the token is cleared even when the server refuses or cannot be reached.
            await Post<object>(ApiPoti.Odjava);
            _authToken = null;
        }

        // ── Artikli ───────────────────────────────────────────────
        public Task<ApiResponse<List<ArtikelDTO>>> GetArtikliAsync(string? iskalniNiz = null) => Get<List<ArtikelDTO>>(Poizvedba(ApiPoti.Artikli, ("iskanje", iskalniNiz)));
        /// <summary>
        /// Item routes fill {id:int} through ApiPoti.Pot. Create posts to the collection route, and
        /// update puts to the item route; the same pattern repeats for the resources below.
        /// </summary>
        public Task<ApiResponse<ArtikelDTO>> GetArtikelAsync(int id) => Get<ArtikelDTO>(ApiPoti.Pot(ApiPoti.Artikel, id));
        public Task<ApiResponse<ArtikelDTO>> CreateArtikelAsync(CreateArtikelDto artikel) => Post<ArtikelDTO>(ApiPoti.Artikli, artikel);
        public Task<ApiResponse<ArtikelDTO>> UpdateArtikelAsync(int id, UpdateArtikelDto artikel) => Put<ArtikelDTO>(ApiPoti.Pot(ApiPoti.Artikel, id), artikel);
        /// <summary>
        /// Throws HttpRequestException on any failure, through Delete.
        /// </summary>
        public Task DeleteArtikelAsync(int id) => Delete(ApiPoti.Pot(ApiPoti.Artikel, id));
        /// <summary>
        /// Searches with a POST body. GetArtikliAsync instead adds ?iskanje= to the query only when
        /// its string is non-null: "kava" gives "api/Artikli?iskanje=kava" and null gives
        /// "api/Artikli".
        /// </summary>
        public Task<ApiResponse<List<ArtikelDTO>>> SearchArtikliAsync(IskanjeArtiklovDto searchDto) => Post<List<ArtikelDTO>>(ApiPoti.IskanjeArtiklov, searchDto);

        // ── Blagajne ──────────────────────────────────────────────
        public Task<ApiResponse<List<BlagajnaDTO>>> GetBlagajneByPoslovalnicaAsync(int poslovalnicaId) => Get<List<BlagajnaDTO>>(ApiPoti.Pot(ApiPoti.BlagajnePoslovalnice, poslovalnicaId));
        /// <summary>
        /// Creation posts to the flat Blagajne route, while the listing goes through a
        /// poslovalnica's own route.
        /// </summary>
        public Task<ApiResponse<BlagajnaDTO>> CreateBlagajnaAsync(CreateBlagajnaDto blagajna) => Post<BlagajnaDTO>(ApiPoti.Blagajne, blagajna);
        /// <summary>
        /// Opening and closing both send {"znesek": amount}; only the route differs. The response
        /// is returned untyped, as an object.
        /// </summary>
        public Task<ApiResponse<object>> OdpriBlagajnoAsync(int blagajnaId, decimal zacetnoStanje) => Post<object>(ApiPoti.Pot(ApiPoti.OdpriBlagajno, blagajnaId), new StanjeBlagajneRequest { Znesek = zacetnoStanje });
        public Task<ApiResponse<object>> ZakljuciBlagajnoAsync(int blagajnaId, decimal koncnoStanje) => Post<object>(ApiPoti.Pot(ApiPoti.ZakljuciBlagajno, blagajnaId), new StanjeBlagajneRequest { Znesek = koncnoStanje });

        // ── Računi ────────────────────────────────────────────────
        public Task<ApiResponse<PosRacunResponse>> CreateBlagajniskiRacunAsync(CreateBlagajniskiRacunDto racun) => Post<PosRacunResponse>(ApiPoti.BlagajniskiRacuni, racun);
        /// <summary>
        /// Returns the same PosRacunResponse type as the PosRacuni calls, although the route
        /// differs.
        /// </summary>
        public Task<ApiResponse<PosRacunResponse>> GetBlagajniskiRacunAsync(int id) => Get<PosRacunResponse>(ApiPoti.Pot(ApiPoti.BlagajniskiRacun, id));
        /// <summary>
        /// Each filter is optional and nulls are dropped, so od alone gives "api/PosRacuni?od="
        /// followed by the escaped "s"-pattern date.
        /// </summary>
        public Task<ApiResponse<List<PosRacunResponse>>> GetPosRacuniAsync(DateTime? od = null, DateTime? @do = null, string? status = null) =>
            Get<List<PosRacunResponse>>(Poizvedba(ApiPoti.PosRacuni, ("od", od), ("do", @do), ("status", status)));
        public Task<ApiResponse<PosRacunResponse>> CreatePosRacunAsync(CreatePosRacunDto racun) => Post<PosRacunResponse>(ApiPoti.PosRacuni, racun);
        public Task<ApiResponse<PosRacunResponse>> GetPosRacunAsync(int id) => Get<PosRacunResponse>(ApiPoti.Pot(ApiPoti.PosRacun, id));
        public Task<ApiResponse<PosRacunDetailResponse>> GetPosRacunDetailAsync(int id) => Get<PosRacunDetailResponse>(ApiPoti.Pot(ApiPoti.PosRacunDetail, id));
        /// <summary>
        /// Sends {"status": value} with PUT to the item's status route; the response is returned
        /// untyped.
        /// </summary>
        public Task<ApiResponse<object>> UpdatePosRacunStatusAsync(int id, string status) => Put<object>(ApiPoti.Pot(ApiPoti.PosRacunStatus, id), new StatusRequest { Status = status });

        // ── Načini plačila ────────────────────────────────────────
        public Task<ApiResponse<List<NacinPlacilaDTO>>> GetNaciniPlacilAsync() => Get<List<NacinPlacilaDTO>>(ApiPoti.NaciniPlacil);
        public Task<ApiResponse<NacinPlacilaDTO>> GetNacinPlacilaAsync(int id) => Get<NacinPlacilaDTO>(ApiPoti.Pot(ApiPoti.NacinPlacila, id));
        /// <summary>
        /// The code is escaped into the path, so a value containing "/" or "?" stays one segment.
        /// </summary>
        public Task<ApiResponse<NacinPlacilaDTO>> GetNacinPlacilaBySifraAsync(string sifra) => Get<NacinPlacilaDTO>(ApiPoti.Pot(ApiPoti.NacinPlacilaSifra, sifra));
        public Task<ApiResponse<List<NacinPlacilaDTO>>> GetAktivniNaciniPlacilAsync() => Get<List<NacinPlacilaDTO>>(ApiPoti.AktivniNaciniPlacil);
        public Task<ApiResponse<List<NacinPlacilaDTO>>> GetGotovinaNaciniPlacilAsync() => Get<List<NacinPlacilaDTO>>(ApiPoti.GotovinaNaciniPlacil);
        public Task<ApiResponse<List<NacinPlacilaDTO>>> GetKarticaNaciniPlacilAsync() => Get<List<NacinPlacilaDTO>>(ApiPoti.KarticaNaciniPlacil);
        public Task<ApiResponse<NacinPlacilaDTO>> CreateNacinPlacilaAsync(CreateNacinPlacilaDTO dto) => Post<NacinPlacilaDTO>(ApiPoti.NaciniPlacil, dto);
        public Task<ApiResponse<NacinPlacilaDTO>> UpdateNacinPlacilaAsync(int id, UpdateNacinPlacilaDTO dto) => Put<NacinPlacilaDTO>(ApiPoti.Pot(ApiPoti.NacinPlacila, id), dto);
        /// <summary>
        /// Throws HttpRequestException on failure, through Delete.
        /// </summary>
        public Task DeleteNacinPlacilaAsync(int id) => Delete(ApiPoti.Pot(ApiPoti.NacinPlacila, id));

        // ── Stranke, cenovne skupine, cenik, happy hour ───────────
        public Task<ApiResponse<List<StrankaDTO>>> GetStrankeAsync(string? iskanje = null) => Get<List<StrankaDTO>>(Poizvedba(ApiPoti.Stranke, ("iskanje", iskanje)));
        public Task<ApiResponse<StrankaDTO>> GetStrankaAsync(int id) => Get<StrankaDTO>(ApiPoti.Pot(ApiPoti.Stranka, id));
        public Task<ApiResponse<StrankaDTO>> CreateStrankaAsync(CreateStrankaDto dto) => Post<StrankaDTO>(ApiPoti.Stranke, dto);
        /// <summary>
        /// Cenovne skupine, ceniki and happy hours each use one collection route for both listing
        /// and creating.
        /// </summary>
        public Task<ApiResponse<List<CenovnaSkupinaDTO>>> GetCenovneSkupineAsync() => Get<List<CenovnaSkupinaDTO>>(ApiPoti.CenovneSkupine);
        public Task<ApiResponse<CenovnaSkupinaDTO>> CreateCenovnaSkupinaAsync(CreateCenovnaSkupinaDto dto) => Post<CenovnaSkupinaDTO>(ApiPoti.CenovneSkupine, dto);
        public Task<ApiResponse<List<CenikDTO>>> GetCenikiAsync() => Get<List<CenikDTO>>(ApiPoti.Ceniki);
        public Task<ApiResponse<CenikDTO>> CreateCenikAsync(CreateCenikDto dto) => Post<CenikDTO>(ApiPoti.Ceniki, dto);
        public Task<ApiResponse<List<HappyHourDTO>>> GetHappyHoursAsync() => Get<List<HappyHourDTO>>(ApiPoti.HappyHours);
        public Task<ApiResponse<HappyHourDTO>> CreateHappyHourAsync(CreateHappyHourDto dto) => Post<HappyHourDTO>(ApiPoti.HappyHours, dto);

        // ── Delavci ───────────────────────────────────────────────
        public Task<ApiResponse<List<DelavecDTO>>> GetDelavciAsync() => Get<List<DelavecDTO>>(ApiPoti.Delavci);
        public Task<ApiResponse<DelavecDTO>> GetDelavecAsync(int id) => Get<DelavecDTO>(ApiPoti.Pot(ApiPoti.Delavec, id));
        public Task<ApiResponse<DelavecDTO>> CreateDelavecAsync(CreateDelavecDto dto) => Post<DelavecDTO>(ApiPoti.Delavci, dto);
        /// <summary>
        /// Reuses CreateDelavecDto as the PUT body.
        /// </summary>
        public Task<ApiResponse<DelavecDTO>> UpdateDelavecAsync(int id, CreateDelavecDto dto) => Put<DelavecDTO>(ApiPoti.Pot(ApiPoti.Delavec, id), dto);
        /// <summary>
        /// Throws HttpRequestException on failure, through Delete.
        /// </summary>
        public Task DeleteDelavecAsync(int id) => Delete(ApiPoti.Pot(ApiPoti.Delavec, id));
        /// <summary>
        /// The PIN goes in the JSON body, not in the URL. A non-success status returns as an
        /// unsuccessful ApiResponse carrying the server's message.
        /// </summary>
        public Task<ApiResponse<DelavecDTO>> PreveriPinAsync(string pin) => Post<DelavecDTO>(ApiPoti.PreveriPin, new PinRequest { Pin = pin });

        // ── Inventura ─────────────────────────────────────────────
        public Task<ApiResponse<List<InventuraDTO>>> GetInventureAsync() => Get<List<InventuraDTO>>(ApiPoti.Inventure);
        public Task<ApiResponse<InventuraDTO>> GetInventuraAsync(int id) => Get<InventuraDTO>(ApiPoti.Pot(ApiPoti.Inventura, id));
        public Task<ApiResponse<InventuraDTO>> CreateInventuraAsync(CreateInventuraDto dto) => Post<InventuraDTO>(ApiPoti.Inventure, dto);
        /// <summary>
        /// The route takes the postavka's id, not the inventura's.
        /// </summary>
        public Task<ApiResponse<object>> PopisArtiklaAsync(int postavkaId, PopisArtiklaDto dto) => Post<object>(ApiPoti.Pot(ApiPoti.PopisArtikla, postavkaId), dto);
        /// <summary>
        /// Posts the empty "{}" body that Post supplies.
        /// </summary>
        public Task<ApiResponse<object>> PotrdiInventuroAsync(int id) => Post<object>(ApiPoti.Pot(ApiPoti.PotrdiInventuro, id));

        // ── KDS, proizvodna mesta ─────────────────────────────────
        public Task<ApiResponse<List<KdsZaslonDTO>>> GetKdsZasloneAsync() => Get<List<KdsZaslonDTO>>(ApiPoti.KdsZasloni);
        public Task<ApiResponse<KdsZaslonDTO>> GetKdsZaslonAsync(int id) => Get<KdsZaslonDTO>(ApiPoti.Pot(ApiPoti.KdsZaslon, id));
        /// <summary>
        /// Lists only the screens under one proizvodno mesto, while GetKdsZasloneAsync lists all of
        /// them.
        /// </summary>
        public Task<ApiResponse<List<KdsZaslonDTO>>> GetKdsZasloneByProizvodnoMestoAsync(int proizvodnoMestoId) => Get<List<KdsZaslonDTO>>(ApiPoti.Pot(ApiPoti.KdsZasloniProizvodnegaMesta, proizvodnoMestoId));
        public Task<ApiResponse<List<ProizvodnoMestoDTO>>> GetProizvodnaMestaAsync() => Get<List<ProizvodnoMestoDTO>>(ApiPoti.ProizvodnaMesta);
        public Task<ApiResponse<ProizvodnoMestoDTO>> CreateProizvodnoMestoAsync(CreateProizvodnoMestoDto dto) => Post<ProizvodnoMestoDTO>(ApiPoti.ProizvodnaMesta, dto);

        // ── Naročila ──────────────────────────────────────────────
        public Task<ApiResponse<List<NarociloDTO>>> GetAktivnaNarocilaAsync() => Get<List<NarociloDTO>>(ApiPoti.AktivnaNarocila);
        public Task<ApiResponse<NarociloDTO>> GetNarociloAsync(int id) => Get<NarociloDTO>(ApiPoti.Pot(ApiPoti.Narocilo, id));
        /// <summary>
        /// Fills the two path placeholders in order, poslovalnicaId then the escaped
        /// stevilkaNarocila, and appends blagajnaId only when one is given. (2, null, "A-7") gives
        /// "api/Poslovalnice/2/Narocila/A-7"; (2, 4, "A-7") adds "?blagajnaId=4".
        /// </summary>
        public Task<ApiResponse<NarociloDTO>> GetNarociloByStevilkaAsync(int poslovalnicaId, int? blagajnaId, string stevilkaNarocila) =>
            Get<NarociloDTO>(Poizvedba(ApiPoti.Pot(ApiPoti.NarociloPoStevilki, poslovalnicaId, stevilkaNarocila), ("blagajnaId", blagajnaId)));
        public Task<ApiResponse<NarociloDTO>> CreateNarociloAsync(CreateNarociloDto dto) => Post<NarociloDTO>(ApiPoti.Narocila, dto);
        /// <summary>
        /// This call and PostreziNarociloAsync post the empty "{}" body to an action route.
        /// </summary>
        public Task<ApiResponse<object>> PostavkaPripravljenaAsync(int postavkaId) => Post<object>(ApiPoti.Pot(ApiPoti.PostavkaPripravljena, postavkaId));
        public Task<ApiResponse<object>> PostreziNarociloAsync(int id) => Post<object>(ApiPoti.Pot(ApiPoti.PostreziNarocilo, id));
        /// <summary>
        /// Reuses CreateNarociloDto as the PUT body.
        /// </summary>
        public Task<ApiResponse<NarociloDTO>> UpdateNarociloAsync(int id, CreateNarociloDto dto) => Put<NarociloDTO>(ApiPoti.Pot(ApiPoti.Narocilo, id), dto);
        /// <summary>
        /// Sends {"status": value} with PUT; the response is returned untyped.
        /// </summary>
        public Task<ApiResponse<object>> UpdateNarociloStatusAsync(int id, string status) => Put<object>(ApiPoti.Pot(ApiPoti.NarociloStatus, id), new StatusRequest { Status = status });

        // ── Prostori, KDS obvestila ───────────────────────────────
        public Task<ApiResponse<List<ProstorDTO>>> GetProstoreAsync() => Get<List<ProstorDTO>>(ApiPoti.Prostori);
        /// <summary>
        /// lastId is a plain int and always sent, so the defaults give "api/KdsObvestila?lastId=0".
        /// The two ids are added only when non-null: (15, 1, null) gives
        /// "?lastId=15&amp;poslovalnicaId=1".
        /// </summary>
        public Task<ApiResponse<List<KdsObvestiloDTO>>> GetKdsObvestilaAsync(int lastId = 0, int? poslovalnicaId = null, int? blagajnaId = null) =>
            Get<List<KdsObvestiloDTO>>(Poizvedba(ApiPoti.KdsObvestila, ("lastId", lastId), ("poslovalnicaId", poslovalnicaId), ("blagajnaId", blagajnaId)));

        // ── Normativi ─────────────────────────────────────────────
        public Task<ApiResponse<List<NormativDTO>>> GetNormativeByArtikelAsync(int artikelId) => Get<List<NormativDTO>>(ApiPoti.Pot(ApiPoti.NormativiArtikla, artikelId));
        public Task<ApiResponse<NormativDTO>> CreateNormativAsync(CreateNormativDto dto) => Post<NormativDTO>(ApiPoti.Normativi, dto);
        public Task<ApiResponse<NormativDTO>> UpdateNormativAsync(int id, UpdateNormativDto dto) => Put<NormativDTO>(ApiPoti.Pot(ApiPoti.Normativ, id), dto);
        /// <summary>
        /// Both deletes throw HttpRequestException on failure. The second one uses the postavka
        /// route, not the normativ route.
        /// </summary>
        public Task DeleteNormativAsync(int id) => Delete(ApiPoti.Pot(ApiPoti.Normativ, id));
        public Task DeleteNormativPostavkaAsync(int id) => Delete(ApiPoti.Pot(ApiPoti.NormativPostavka, id));
        /// <summary>
        /// Reads the body as a bare JSON number. An empty body yields 0 with Success true, so a 0
        /// does not always come from the server.
        /// </summary>
        public Task<ApiResponse<decimal>> GetNormativCenaAsync(int id) => Get<decimal>(ApiPoti.Pot(ApiPoti.NormativCena, id));

        // ── Statistika ────────────────────────────────────────────
        public Task<ApiResponse<DashboardDTO>> GetDashboardAsync() => Get<DashboardDTO>(ApiPoti.Dashboard);
        /// <summary>
        /// Without datum, the route goes out with no query; with one, it adds "?datum=" followed by
        /// the escaped "s"-pattern value.
        /// </summary>
        public Task<ApiResponse<DnevnoPorociloDTO>> GetDnevnoPorociloAsync(DateTime? datum = null) => Get<DnevnoPorociloDTO>(Poizvedba(ApiPoti.DnevnoPorocilo, ("datum", datum)));
        public Task<ApiResponse<List<PrometDTO>>> GetPrometAsync(DateTime? od = null, DateTime? @do = null) => Get<List<PrometDTO>>(Poizvedba(ApiPoti.Promet, ("od", od), ("do", @do)));
        /// <summary>
        /// top is always sent, 20 by default, while od and do appear only when given.
        /// </summary>
        public Task<ApiResponse<List<ArtikelDTO>>> GetTopArtikliAsync(DateTime? od = null, DateTime? @do = null, int top = 20) =>
            Get<List<ArtikelDTO>>(Poizvedba(ApiPoti.TopArtikli, ("od", od), ("do", @do), ("top", top)));
        /// <summary>
        /// Both dates are optional and dropped when null.
        /// </summary>
        public Task<ApiResponse<List<StrankaStatistikaDTO>>> GetStatistikaStrankAsync(DateTime? od = null, DateTime? @do = null) =>
            Get<List<StrankaStatistikaDTO>>(Poizvedba(ApiPoti.StatistikaStrank, ("od", od), ("do", @do)));

        // ── Poslovalnice ──────────────────────────────────────────
        public Task<ApiResponse<List<PoslovalnicaDTO>>> GetPoslovalniceAsync() => Get<List<PoslovalnicaDTO>>(ApiPoti.Poslovalnice);
        public Task<ApiResponse<PoslovalnicaDTO>> GetPoslovalnicaAsync(int id) => Get<PoslovalnicaDTO>(ApiPoti.Pot(ApiPoti.Poslovalnica, id));
        public Task<ApiResponse<PoslovalnicaDTO>> CreatePoslovalnicaAsync(CreatePoslovalnicaDto dto) => Post<PoslovalnicaDTO>(ApiPoti.Poslovalnice, dto);
        public Task<ApiResponse<PoslovalnicaDTO>> UpdatePoslovalnicaAsync(int id, UpdatePoslovalnicaDto dto) => Put<PoslovalnicaDTO>(ApiPoti.Pot(ApiPoti.Poslovalnica, id), dto);
        /// <summary>
        /// Throws HttpRequestException on failure, through Delete.
        /// </summary>
        public Task DeletePoslovalnicaAsync(int id) => Delete(ApiPoti.Pot(ApiPoti.Poslovalnica, id));

        // ── Predračuni, prevzemi ──────────────────────────────────
        public Task<ApiResponse<List<PredracunDTO>>> GetPredracuniAsync() => Get<List<PredracunDTO>>(ApiPoti.Predracuni);
        /// <summary>
        /// Both predracun calls reuse CreateBlagajniskiRacunDto as the body. Convert posts it to
        /// the pretvori route of an existing id, and both return untyped objects.
        /// </summary>
        public Task<ApiResponse<object>> CreatePredracunAsync(CreateBlagajniskiRacunDto dto) => Post<object>(ApiPoti.Predracuni, dto);
        public Task<ApiResponse<object>> ConvertPredracunAsync(int id, CreateBlagajniskiRacunDto dto) => Post<object>(ApiPoti.Pot(ApiPoti.PretvoriPredracun, id), dto);
        /// <summary>
        /// Date filters are optional and dropped when null.
        /// </summary>
        public Task<ApiResponse<List<PrevzemDTO>>> GetPrevzemiAsync(DateTime? od = null, DateTime? @do = null) => Get<List<PrevzemDTO>>(Poizvedba(ApiPoti.Prevzemi, ("od", od), ("do", @do)));
        public Task<ApiResponse<PrevzemDTO>> GetPrevzemAsync(int id) => Get<PrevzemDTO>(ApiPoti.Pot(ApiPoti.Prevzem, id));
        public Task<ApiResponse<PrevzemDTO>> CreatePrevzemAsync(CreatePrevzemDto dto) => Post<PrevzemDTO>(ApiPoti.Prevzemi, dto);
        /// <summary>
        /// Posts the empty "{}" body to the storniraj route.
        /// </summary>
        public Task<ApiResponse<object>> StornirajPrevzemAsync(int id) => Post<object>(ApiPoti.Pot(ApiPoti.StornirajPrevzem, id));

        // ── Tiskalniki ────────────────────────────────────────────
        public Task<ApiResponse<List<ProizvodnoMestoTiskalnikDTO>>> GetProizvodnaMestaTiskalnikiAsync() => Get<List<ProizvodnoMestoTiskalnikDTO>>(ApiPoti.ProizvodnaMestaTiskalniki);
        /// <summary>
        /// Returns link rows, ProizvodnoMestoTiskalnikDTO, not TiskalnikDTO; the printers
        /// themselves come from GetTiskalnikAsync.
        /// </summary>
        public Task<ApiResponse<List<ProizvodnoMestoTiskalnikDTO>>> GetTiskalnikiByProizvodnoMestoAsync(int proizvodnoMestoId) =>
            Get<List<ProizvodnoMestoTiskalnikDTO>>(ApiPoti.Pot(ApiPoti.TiskalnikiProizvodnegaMesta, proizvodnoMestoId));
        public Task<ApiResponse<List<TiskalnikDTO>>> GetTiskalnikiAsync() => Get<List<TiskalnikDTO>>(ApiPoti.Tiskalniki);
        public Task<ApiResponse<TiskalnikDTO>> GetTiskalnikAsync(int id) => Get<TiskalnikDTO>(ApiPoti.Pot(ApiPoti.Tiskalnik, id));

        // ── Šifranti ──────────────────────────────────────────────
        public Task<ApiResponse<List<EnotaMereDTO>>> GetEnoteMereAsync() => Get<List<EnotaMereDTO>>(ApiPoti.EnoteMere);
        public Task<ApiResponse<List<SkupinaDTO>>> GetSkupineNabavneAsync() => Get<List<SkupinaDTO>>(ApiPoti.SkupineNabavne);
        public Task<ApiResponse<List<SkupinaDTO>>> GetSkupineProdajneAsync() => Get<List<SkupinaDTO>>(ApiPoti.SkupineProdajne);
        /// <summary>
        /// The same prodajne route family, read into SkupinaHierarhijaDTO rather than SkupinaDTO.
        /// </summary>
        public Task<ApiResponse<List<SkupinaHierarhijaDTO>>> GetSkupineProdajneHierarhijaAsync() => Get<List<SkupinaHierarhijaDTO>>(ApiPoti.SkupineProdajneHierarhija);
        public Task<ApiResponse<List<SkupinaDTO>>> GetSkupineProdajneGlavneAsync() => Get<List<SkupinaDTO>>(ApiPoti.SkupineProdajneGlavne);
        public Task<ApiResponse<List<SkupinaDTO>>> GetSkupineProdajnePodskupineAsync(int parentId) => Get<List<SkupinaDTO>>(ApiPoti.Pot(ApiPoti.SkupineProdajnePodskupine, parentId));
        /// <summary>
        /// Nabavne and prodajne groups share CreateSkupinaDto and differ only in route; each POST
        /// goes to the route its list GET uses.
        /// </summary>
        public Task<ApiResponse<SkupinaDTO>> CreateSkupinoNabavnoAsync(CreateSkupinaDto dto) => Post<SkupinaDTO>(ApiPoti.SkupineNabavne, dto);
        public Task<ApiResponse<SkupinaDTO>> CreateSkupinoProdajnoAsync(CreateSkupinaDto dto) => Post<SkupinaDTO>(ApiPoti.SkupineProdajne, dto);
        public Task<ApiResponse<List<DobaviteljDTO>>> GetDobaviteljiAsync() => Get<List<DobaviteljDTO>>(ApiPoti.Dobavitelji);
        public Task<ApiResponse<DobaviteljDTO>> CreateDobaviteljAsync(CreateDobaviteljDto dto) => Post<DobaviteljDTO>(ApiPoti.Dobavitelji, dto);
        public Task<ApiResponse<List<SkladisceDTO>>> GetSkladiscaAsync() => Get<List<SkladisceDTO>>(ApiPoti.Skladisca);
        public Task<ApiResponse<SkladisceDTO>> CreateSkladisceAsync(CreateSkladisceDto dto) => Post<SkladisceDTO>(ApiPoti.Skladisca, dto);

        // ── Zaloga ────────────────────────────────────────────────
        public Task<ApiResponse<List<ZalogaInfo>>> GetZalogaBySkladisceAsync(int skladisceId) => Get<List<ZalogaInfo>>(ApiPoti.Pot(ApiPoti.ZalogaSkladisca, skladisceId));
        /// <summary>
        /// The route carries artikelId, and skladisceId is only an optional query filter.
        /// GetZalogaSkladisceArtiklaAsync puts both ids in the path instead, skladisceId first.
        /// </summary>
        public Task<ApiResponse<ZalogaInfo>> GetZalogaArtiklaAsync(int artikelId, int? skladisceId = null) =>
            Get<ZalogaInfo>(Poizvedba(ApiPoti.Pot(ApiPoti.ZalogaArtikla, artikelId), ("skladisceId", skladisceId)));
        public Task<ApiResponse<ZalogaInfo>> GetZalogaSkladisceArtiklaAsync(int skladisceId, int artikelId) => Get<ZalogaInfo>(ApiPoti.Pot(ApiPoti.ZalogaSkladisceArtikla, skladisceId, artikelId));
        /// <summary>
        /// Both filters are optional; with neither given, the bare "api/Zaloga/fifo" is requested.
        /// </summary>
        public Task<ApiResponse<List<FifoZalogaDTO>>> GetFifoZalogaAsync(int? skladisceId = null, int? artikelId = null) =>
            Get<List<FifoZalogaDTO>>(Poizvedba(ApiPoti.FifoZaloga, ("skladisceId", skladisceId), ("artikelId", artikelId)));
        /// <summary>
        /// artikelId goes into the path, and skladisceId is appended only when non-null.
        /// </summary>
        public Task<ApiResponse<List<GibanjeZalogeDTO>>> GetGibanjeZalogeAsync(int artikelId, int? skladisceId = null) =>
            Get<List<GibanjeZalogeDTO>>(Poizvedba(ApiPoti.Pot(ApiPoti.GibanjeZaloge, artikelId), ("skladisceId", skladisceId)));

        // ── Uporabniki ────────────────────────────────────────────
        public Task<ApiResponse<List<UporabnikDTO>>> GetUporabnikiAsync() => Get<List<UporabnikDTO>>(ApiPoti.Uporabniki);
        public Task<ApiResponse<UporabnikDTO>> CreateUporabnikAsync(CreateUporabnikDto dto) => Post<UporabnikDTO>(ApiPoti.Uporabniki, dto);
        /// <summary>
        /// Reuses CreateUporabnikDto, so geslo is serialized on every update, as null when unset.
        /// </summary>
        public Task<ApiResponse<UporabnikDTO>> UpdateUporabnikAsync(int id, CreateUporabnikDto dto) => Put<UporabnikDTO>(ApiPoti.Pot(ApiPoti.Uporabnik, id), dto);
        /// <summary>
        /// Throws HttpRequestException on failure, through Delete.
        /// </summary>
        public Task DeleteUporabnikAsync(int id) => Delete(ApiPoti.Pot(ApiPoti.Uporabnik, id));

        // ── Zaključek, številčenje, FURS ──────────────────────────
        public Task<ApiResponse<object>> CreateZakljucekAsync(CreateZakljucekDto dto) => Post<object>(ApiPoti.Zakljucki, dto);
        /// <summary>
        /// All three filters are optional and each is dropped when null; with none given, the bare
        /// route is requested.
        /// </summary>
        public Task<ApiResponse<List<StevilcenjeNastavitevDTO>>> GetStevilcenjeNastavitveAsync(int? poslovalnicaId = null, int? blagajnaId = null, int? leto = null) =>
            Get<List<StevilcenjeNastavitevDTO>>(Poizvedba(ApiPoti.StevilcenjeNastavitve, ("poslovalnicaId", poslovalnicaId), ("blagajnaId", blagajnaId), ("leto", leto)));
        /// <summary>
        /// A GET with optional poslovalnicaId and blagajnaId filters, read into
        /// FursSlovenijaSyncResponse.
        /// </summary>
        public Task<ApiResponse<FursSlovenijaSyncResponse>> SyncFiskalizacijaSlovenijaAsync(int? poslovalnicaId = null, int? blagajnaId = null) =>
            Get<FursSlovenijaSyncResponse>(Poizvedba(ApiPoti.FursSlovenijaSync, ("poslovalnicaId", poslovalnicaId), ("blagajnaId", blagajnaId)));
        /// <summary>
        /// Posts the request object as its JSON body and reads the reply into
        /// FursPotrdiRacunResponse.
        /// </summary>
        public Task<ApiResponse<FursPotrdiRacunResponse>> PotrdiRacunSlovenijaAsync(FursPotrdiRacunRequest request) => Post<FursPotrdiRacunResponse>(ApiPoti.FursSlovenijaPotrdi, request);

        // ── Pripomočki ────────────────────────────────────────────
        public async Task<bool> CheckConnectionAsync() => (await Get<object>(ApiPoti.Zdravje)).Success;
        public Task<ApiResponse<RacunInfo>> GetRacunInfoAsync() => Get<RacunInfo>(ApiPoti.RacunInfo);
        /// <summary>
        /// racunId fills the route's only placeholder.
        /// </summary>
        public Task<ApiResponse<List<ArtikelProizvodnoMestoDTO>>> GetArtikelProizvodnaMestaAsync(int racunId) =>
            Get<List<ArtikelProizvodnoMestoDTO>>(ApiPoti.Pot(ApiPoti.ArtikelProizvodnaMesta, racunId));
    }
}

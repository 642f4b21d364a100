/*
 * Defines the JSON shapes for receipts, payments, payment methods, customers, price groups, price
 * lists, happy hours, staff, stock counts, production places, kitchen screens and orders.
 * Newtonsoft.Json serializes and deserializes them. Every class is a plain property bag with no
 * logic: each JsonProperty attribute fixes the camelCase key its property maps to. Renaming a C#
 * property leaves the wire format alone, but editing an attribute string changes it. Classes nest
 * only through lists: a receipt body holds item and payment lists, and an order holds item lists.
 * Nullable types mark the values that may be absent.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LorlaNex.Services
{
    /// <summary>
    /// Carries one line item's quantity, price, tax, discount and total as decimals, which
    /// Newtonsoft writes and reads as JSON numbers without binary floating-point rounding. Nothing
    /// here ties ZnesekSkupaj to the other amounts, so whoever builds an instance must compute the
    /// total itself.
    /// </summary>
    public class FursRacunPostavkaDto
    {
        [JsonProperty("artikelID")]
        public int ArtikelID { get; set; }
        [JsonProperty("kolicina")]
        public decimal Kolicina { get; set; }
        [JsonProperty("cena")]
        public decimal Cena { get; set; }
        /// <summary>
        /// The key here is "ddv", while CreateNarociloPostavkaDto uses "stopnjaDDV". The two item
        /// shapes are not interchangeable on the wire.
        /// </summary>
        [JsonProperty("ddv")]
        public decimal DDV { get; set; }
        [JsonProperty("popust")]
        public decimal Popust { get; set; }
        [JsonProperty("znesekSkupaj")]
        public decimal ZnesekSkupaj { get; set; }
    }

    /// <summary>
    /// Three flags plus six optional strings. A missing key leaves a bool false and a string null.
    /// Success being true does not by itself ensure that ZOI, EOR or QRVsebina were filled.
    /// </summary>
    public class FursPotrdiRacunResponse
    {
        [JsonProperty("success")]
        public bool Success { get; set; }
        [JsonProperty("required")]
        public bool Required { get; set; }
        [JsonProperty("naknadno")]
        public bool Naknadno { get; set; }
        [JsonProperty("zoi")]
        public string? ZOI { get; set; }
        [JsonProperty("eor")]
        public string? EOR { get; set; }
        [JsonProperty("qrVsebina")]
        public string? QRVsebina { get; set; }
        [JsonProperty("fursStatus")]
        public string? FursStatus { get; set; }
        [JsonProperty("fursNapaka")]
        public string? FursNapaka { get; set; }
        [JsonProperty("fursOkolje")]
        public string? FursOkolje { get; set; }
    }

    /// <summary>
    /// StrankaID is the only optional id. With default serializer settings it is written as JSON
    /// null when unset. Both lists have no initializer, so they stay null until assigned, and an
    /// unassigned list is serialized as null rather than as an empty array.
    /// </summary>
    public class CreateBlagajniskiRacunDto
    {
        [JsonProperty("blagajnaID")]
        public int BlagajnaID { get; set; }
        [JsonProperty("skladisceID")]
        public int SkladisceID { get; set; }
        [JsonProperty("strankaID")]
        public int? StrankaID { get; set; }
        [JsonProperty("postavke")]
        public List<CreateRacunPostavkaDto> Postavke { get; set; }
        [JsonProperty("placila")]
        public List<CreatePlaciloDto> Placila { get; set; }
    }

    /// <summary>
    /// Sends only an article id and a quantity, with no price, tax or discount, unlike
    /// FursRacunPostavkaDto. Being decimal, Kolicina can hold fractional amounts such as 0.5.
    /// </summary>
    public class CreateRacunPostavkaDto
    {
        [JsonProperty("artikelID")]
        public int ArtikelID { get; set; }
        [JsonProperty("kolicina")]
        public decimal Kolicina { get; set; }
    }

    /// <summary>
    /// One payment entry. A receipt can hold several in Placila, for example 10.00 under one
    /// NacinPlacilaID and 15.50 under another, making 25.50 in total.
    /// </summary>
    public class CreatePlaciloDto
    {
        [JsonProperty("nacinPlacilaID")]
        public int NacinPlacilaID { get; set; }
        [JsonProperty("znesek")]
        public decimal Znesek { get; set; }
    }

    /// <summary>DTO za način plačila</summary>
    public class NacinPlacilaDTO
    {
        [JsonProperty("nacinPlacilaID")]
        public int NacinPlacilaID { get; set; }
        [JsonProperty("sifra")]
        public string Sifra { get; set; }
        [JsonProperty("naziv")]
        public string Naziv { get; set; }
        [JsonProperty("opis")]
        public string? Opis { get; set; }
        /// <summary>
        /// JeGotovina, JeKartica and ZahtevaReferenco are independent bools. This class does not
        /// stop more than one of them being true.
        /// </summary>
        [JsonProperty("jeGotovina")]
        public bool JeGotovina { get; set; }
        [JsonProperty("jeKartica")]
        public bool JeKartica { get; set; }
        [JsonProperty("zahtevaReferenco")]
        public bool ZahtevaReferenco { get; set; }
        [JsonProperty("aktivno")]
        public bool Aktivno { get; set; }
        /// <summary>
        /// Nullable, so a record with no ordering value reads as null rather than 0 and stays
        /// distinguishable from an explicit zero.
        /// </summary>
        [JsonProperty("vrstniRed")]
        public int? VrstniRed { get; set; }
    }

    /// <summary>Telo za kreiranje načina plačila</summary>
    public class CreateNacinPlacilaDTO
    {
        /// <summary>
        /// Repeats every key of NacinPlacilaDTO except nacinPlacilaID, which appears only on the
        /// read shape.
        /// </summary>
        [JsonProperty("sifra")]
        public string Sifra { get; set; }
        [JsonProperty("naziv")]
        public string Naziv { get; set; }
        [JsonProperty("opis")]
        public string? Opis { get; set; }
        [JsonProperty("jeGotovina")]
        public bool JeGotovina { get; set; }
        [JsonProperty("jeKartica")]
        public bool JeKartica { get; set; }
        [JsonProperty("zahtevaReferenco")]
        public bool ZahtevaReferenco { get; set; }
        /// <summary>
        /// A plain bool, so an instance whose Aktivno was never set is sent as false.
        /// </summary>
        [JsonProperty("aktivno")]
        public bool Aktivno { get; set; }
        [JsonProperty("vrstniRed")]
        public int? VrstniRed { get; set; }
    }

    /// <summary>Telo za posodobitev načina plačila</summary>
    public class UpdateNacinPlacilaDTO
    {
        /// <summary>
        /// Every property here is nullable, including the bools and VrstniRed, so an unset field
        /// can be told apart from false or 0. With default Newtonsoft settings, unset fields are
        /// still written as JSON null. Only a NullValueHandling.Ignore setting would leave them out
        /// of the body.
        /// </summary>
        [JsonProperty("sifra")]
        public string? Sifra { get; set; }
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
        [JsonProperty("opis")]
        public string? Opis { get; set; }
        [JsonProperty("jeGotovina")]
        public bool? JeGotovina { get; set; }
        [JsonProperty("jeKartica")]
        public bool? JeKartica { get; set; }
        [JsonProperty("zahtevaReferenco")]
        public bool? ZahtevaReferenco { get; set; }
        [JsonProperty("aktivno")]
        public bool? Aktivno { get; set; }
        [JsonProperty("vrstniRed")]
        public int? VrstniRed { get; set; }
    }

    /// <summary>DTO za stranko</summary>
    public class StrankaDTO
    {
        [JsonProperty("strankaID")]
        public int StrankaID { get; set; }
        [JsonProperty("sifraStranke")]
        public string SifraStranke { get; set; }
        /// <summary>
        /// Ime has no nullable annotation, while Priimek and NazivPodjetja may be null.
        /// </summary>
        [JsonProperty("ime")]
        public string Ime { get; set; }
        [JsonProperty("priimek")]
        public string? Priimek { get; set; }
        [JsonProperty("nazivPodjetja")]
        public string? NazivPodjetja { get; set; }
        [JsonProperty("telefon")]
        public string? Telefon { get; set; }
        [JsonProperty("email")]
        public string? Email { get; set; }
        /// <summary>
        /// A plain decimal, so a missing key reads as 0. This class does not fix whether the value
        /// is a fraction or a percentage.
        /// </summary>
        [JsonProperty("privzetiPopust")]
        public decimal PrivzetiPopust { get; set; }
        [JsonProperty("cenovnaSkupinaID")]
        public int? CenovnaSkupinaID { get; set; }
    }

    /// <summary>Telo za kreiranje stranke</summary>
    public class CreateStrankaDto
    {
        /// <summary>
        /// Adds tipStranke, tax number and address keys that StrankaDTO lacks. Newtonsoft skips
        /// unknown keys by default, so those values are not kept when a customer is read back
        /// through StrankaDTO.
        /// </summary>
        [JsonProperty("sifraStranke")]
        public string SifraStranke { get; set; }
        [JsonProperty("tipStranke")]
        public string TipStranke { get; set; }
        [JsonProperty("ime")]
        public string Ime { get; set; }
        [JsonProperty("priimek")]
        public string? Priimek { get; set; }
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
        [JsonProperty("telefon")]
        public string? Telefon { get; set; }
        [JsonProperty("email")]
        public string? Email { get; set; }
        [JsonProperty("privzetiPopust")]
        public decimal PrivzetiPopust { get; set; }
        [JsonProperty("cenovnaSkupinaID")]
        public int? CenovnaSkupinaID { get; set; }
    }

    /// <summary>DTO za cenovno skupino</summary>
    public class CenovnaSkupinaDTO
    {
        [JsonProperty("cenovnaSkupinaID")]
        public int CenovnaSkupinaID { get; set; }
        /// <summary>
        /// Nullable, so a missing or null poslovalnicaID reads as null instead of 0.
        /// </summary>
        [JsonProperty("poslovalnicaID")]
        public int? PoslovalnicaID { get; set; }
        [JsonProperty("sifra")]
        public string Sifra { get; set; }
        [JsonProperty("naziv")]
        public string Naziv { get; set; }
        [JsonProperty("popust")]
        public decimal Popust { get; set; }
        [JsonProperty("jePOS")]
        public bool JePOS { get; set; }
    }

    /// <summary>Telo za kreiranje cenovne skupine</summary>
    public class CreateCenovnaSkupinaDto
    {
        /// <summary>
        /// Sends only code, name and discount. The poslovalnicaID and jePOS keys of
        /// CenovnaSkupinaDTO are not part of this body.
        /// </summary>
        [JsonProperty("sifra")]
        public string Sifra { get; set; }
        [JsonProperty("naziv")]
        public string Naziv { get; set; }
        [JsonProperty("popust")]
        public decimal Popust { get; set; }
    }

    /// <summary>DTO za cenik</summary>
    public class CenikDTO
    {
        [JsonProperty("cenikID")]
        public int CenikID { get; set; }
        [JsonProperty("artikelID")]
        public int ArtikelID { get; set; }
        /// <summary>
        /// PoslovalnicaID, CenovnaSkupinaID and StrankaID are all nullable, so a price row may
        /// carry any combination of them, including none.
        /// </summary>
        [JsonProperty("poslovalnicaID")]
        public int? PoslovalnicaID { get; set; }
        [JsonProperty("cenovnaSkupinaID")]
        public int? CenovnaSkupinaID { get; set; }
        [JsonProperty("strankaID")]
        public int? StrankaID { get; set; }
        [JsonProperty("cena")]
        public decimal Cena { get; set; }
        /// <summary>
        /// Both bounds are nullable DateTime values that Newtonsoft fills from ISO 8601 strings. A
        /// null or missing bound deserializes as null, leaving no value for that end of the range.
        /// </summary>
        [JsonProperty("veljavnostOd")]
        public DateTime? VeljavnostOd { get; set; }
        [JsonProperty("veljavnostDo")]
        public DateTime? VeljavnostDo { get; set; }
        [JsonProperty("aktivno")]
        public bool Aktivno { get; set; }
    }

    /// <summary>Telo za kreiranje cene</summary>
    public class CreateCenikDto
    {
        /// <summary>
        /// Has no validity dates, branch id or active flag; those keys appear only on CenikDTO.
        /// </summary>
        [JsonProperty("artikelID")]
        public int ArtikelID { get; set; }
        [JsonProperty("cenovnaSkupinaID")]
        public int? CenovnaSkupinaID { get; set; }
        [JsonProperty("strankaID")]
        public int? StrankaID { get; set; }
        [JsonProperty("cena")]
        public decimal Cena { get; set; }
    }

    /// <summary>DTO za happy hour</summary>
    public class HappyHourDTO
    {
        [JsonProperty("happyHourID")]
        public int HappyHourID { get; set; }
        [JsonProperty("naziv")]
        public string Naziv { get; set; }
        [JsonProperty("danVTednu")]
        public int? DanVTednu { get; set; }
        /// <summary>
        /// UraOd and UraDo are TimeSpan here but strings in CreateHappyHourDto. On read, Newtonsoft
        /// turns text such as "16:00:00" into a TimeSpan of 16 hours, and text it cannot parse
        /// makes deserialization throw.
        /// </summary>
        [JsonProperty("uraOd")]
        public TimeSpan UraOd { get; set; }
        [JsonProperty("uraDo")]
        public TimeSpan UraDo { get; set; }
        [JsonProperty("tipPopusta")]
        public string TipPopusta { get; set; }
        [JsonProperty("vrednostPopusta")]
        public decimal VrednostPopusta { get; set; }
        /// <summary>
        /// The two ZaVse flags sit beside the optional id lists, and nothing here keeps them
        /// consistent. A record can carry ZaVseArtikle true alongside a non-empty ArtikliIDs.
        /// </summary>
        [JsonProperty("zaVseArtikle")]
        public bool ZaVseArtikle { get; set; }
        [JsonProperty("zaVseBlagajne")]
        public bool ZaVseBlagajne { get; set; }
        [JsonProperty("aktivno")]
        public bool Aktivno { get; set; }
        [JsonProperty("artikliIDs")]
        public List<int>? ArtikliIDs { get; set; }
        [JsonProperty("blagajneIDs")]
        public List<int>? BlagajneIDs { get; set; }
    }

    /// <summary>Telo za kreiranje happy hour</summary>
    public class CreateHappyHourDto
    {
        [JsonProperty("naziv")]
        public string Naziv { get; set; }
        [JsonProperty("opis")]
        public string? Opis { get; set; }
        [JsonProperty("danVTednu")]
        public int? DanVTednu { get; set; }
        /// <summary>
        /// Plain strings, so this class does not check the time format. The sender must produce
        /// text the receiving side accepts, and HappyHourDTO later reads the same keys as TimeSpan.
        /// </summary>
        [JsonProperty("uraOd")]
        public string UraOd { get; set; }
        [JsonProperty("uraDo")]
        public string UraDo { get; set; }
        [JsonProperty("tipPopusta")]
        public string TipPopusta { get; set; }
        [JsonProperty("vrednostPopusta")]
        public decimal VrednostPopusta { get; set; }
        [JsonProperty("zaVseArtikle")]
        public bool ZaVseArtikle { get; set; }
        [JsonProperty("zaVseBlagajne")]
        public bool ZaVseBlagajne { get; set; }
        /// <summary>
        /// Null and an empty list are distinct here. Under default settings, null is written as
        /// JSON null and an empty list as [].
        /// </summary>
        [JsonProperty("artikliIDs")]
        public List<int>? ArtikliIDs { get; set; }
        [JsonProperty("blagajneIDs")]
        public List<int>? BlagajneIDs { get; set; }
    }

    /// <summary>DTO za delavca</summary>
    public class DelavecDTO
    {
        [JsonProperty("delavecID")]
        public int DelavecID { get; set; }
        [JsonProperty("ime")]
        public string Ime { get; set; }
        [JsonProperty("priimek")]
        public string Priimek { get; set; }
        [JsonProperty("vloga")]
        public string? Vloga { get; set; }
        /// <summary>
        /// Being a string, a PIN keeps any leading zeros, which an int would drop. A missing key
        /// reads as null.
        /// </summary>
        [JsonProperty("pin")]
        public string? PIN { get; set; }
    }

    /// <summary>Telo za kreiranje delavca</summary>
    public class CreateDelavecDto
    {
        /// <summary>
        /// SifraDelavca, Ime, Priimek and DavcnaStevilka carry no nullable annotation, while the
        /// remaining text fields are optional.
        /// </summary>
        [JsonProperty("sifraDelavca")]
        public string SifraDelavca { get; set; }
        [JsonProperty("ime")]
        public string Ime { get; set; }
        [JsonProperty("priimek")]
        public string Priimek { get; set; }
        [JsonProperty("davcnaStevilka")]
        public string DavcnaStevilka { get; set; }
        [JsonProperty("emso")]
        public string? Emso { get; set; }
        [JsonProperty("telefon")]
        public string? Telefon { get; set; }
        [JsonProperty("email")]
        public string? Email { get; set; }
        [JsonProperty("pin")]
        public string? Pin { get; set; }
        [JsonProperty("vloga")]
        public string? Vloga { get; set; }
        [JsonProperty("poslovalnicaID")]
        public int? PoslovalnicaID { get; set; }
        [JsonProperty("naslov")]
        public string? Naslov { get; set; }
        [JsonProperty("posta")]
        public string? Posta { get; set; }
        [JsonProperty("kraj")]
        public string? Kraj { get; set; }
        /// <summary>
        /// Nullable dates, which Newtonsoft writes as ISO 8601 strings by default and writes as
        /// null when unset.
        /// </summary>
        [JsonProperty("datumRojstva")]
        public DateTime? DatumRojstva { get; set; }
        [JsonProperty("datumZaposlitve")]
        public DateTime? DatumZaposlitve { get; set; }
        /// <summary>
        /// A plain bool, so it is sent as false unless set.
        /// </summary>
        [JsonProperty("aktivno")]
        public bool Aktivno { get; set; }
    }

    /// <summary>DTO za inventuro</summary>
    public class InventuraDTO
    {
        [JsonProperty("inventuraID")]
        public int InventuraID { get; set; }
        [JsonProperty("naziv")]
        public string Naziv { get; set; }
        /// <summary>
        /// A free string; no set of allowed values is defined here.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }
    }

    /// <summary>Telo za kreiranje inventure</summary>
    public class CreateInventuraDto
    {
        /// <summary>
        /// Only SkladisceID is a non-nullable type, and every other field is a nullable string. The
        /// three fixed KomisijaClan slots mean at most three committee names fit in one body.
        /// </summary>
        [JsonProperty("skladisceID")]
        public int SkladisceID { get; set; }
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
        [JsonProperty("tipInventure")]
        public string? TipInventure { get; set; }
        [JsonProperty("komisijaClan1")]
        public string? KomisijaClan1 { get; set; }
        [JsonProperty("komisijaClan2")]
        public string? KomisijaClan2 { get; set; }
        [JsonProperty("komisijaClan3")]
        public string? KomisijaClan3 { get; set; }
        [JsonProperty("opomba")]
        public string? Opomba { get; set; }
    }

    /// <summary>Telo za popis posameznega artikla</summary>
    public class PopisArtiklaDto
    {
        /// <summary>
        /// The body itself holds no article or inventory id, only the counted quantity and two
        /// optional notes.
        /// </summary>
        [JsonProperty("kolicinaPopisana")]
        public decimal KolicinaPopisana { get; set; }
        [JsonProperty("opomba")]
        public string? Opomba { get; set; }
        [JsonProperty("razlogRazlike")]
        public string? RazlogRazlike { get; set; }
    }

    /// <summary>DTO za KDS zaslon</summary>
    public class KdsZaslonDTO
    {
        [JsonProperty("zaslonID")]
        public int ZaslonID { get; set; }
        [JsonProperty("naziv")]
        public string Naziv { get; set; }
        /// <summary>
        /// Non-nullable, so a missing key reads as 0 rather than null.
        /// </summary>
        [JsonProperty("proizvodnoMestoID")]
        public int ProizvodnoMestoID { get; set; }
    }

    /// <summary>DTO za proizvodno mesto</summary>
    public class ProizvodnoMestoDTO
    {
        [JsonProperty("proizvodnoMestoID")]
        public int ProizvodnoMestoID { get; set; }
        [JsonProperty("sifra")]
        public string Sifra { get; set; }
        [JsonProperty("naziv")]
        public string Naziv { get; set; }
        /// <summary>
        /// TipMesta is a free string with no allowed values defined here.
        /// </summary>
        [JsonProperty("tipMesta")]
        public string TipMesta { get; set; }
    }

    /// <summary>Telo za kreiranje proizvodnega mesta</summary>
    public class CreateProizvodnoMestoDto
    {
        /// <summary>
        /// PoslovalnicaID is required by type here but does not appear on ProizvodnoMestoDTO at
        /// all.
        /// </summary>
        [JsonProperty("poslovalnicaID")]
        public int PoslovalnicaID { get; set; }
        [JsonProperty("sifra")]
        public string Sifra { get; set; }
        [JsonProperty("naziv")]
        public string Naziv { get; set; }
        [JsonProperty("tipMesta")]
        public string TipMesta { get; set; }
    }

    /// <summary>DTO za naročilo</summary>
    public class NarociloDTO
    {
        /// <summary>
        /// Almost every field is nullable, so a sparse JSON object still deserializes.
        /// </summary>
        [JsonProperty("narociloID")]
        public int NarociloID { get; set; }
        [JsonProperty("stevilkaNarocila")]
        public string? StevilkaNarocila { get; set; }
        [JsonProperty("status")]
        public string? Status { get; set; }
        [JsonProperty("poslovalnicaID")]
        public int? PoslovalnicaID { get; set; }
        [JsonProperty("blagajnaID")]
        public int? BlagajnaID { get; set; }
        [JsonProperty("tipNarocila")]
        public string? TipNarocila { get; set; }
        [JsonProperty("oznakaMize")]
        public string? OznakaMize { get; set; }
        [JsonProperty("datumKreiranja")]
        public DateTime? DatumKreiranja { get; set; }
        /// <summary>
        /// Stays null when the key is absent, which differs from an empty list sent as [].
        /// </summary>
        [JsonProperty("postavke")]
        public List<NarociloPostavkaDTO>? Postavke { get; set; }
    }

    /// <summary>DTO za postavko naročila</summary>
    public class NarociloPostavkaDTO
    {
        [JsonProperty("narociloPostavkaID")]
        public int NarociloPostavkaID { get; set; }
        [JsonProperty("artikelID")]
        public int ArtikelID { get; set; }
        [JsonProperty("kolicina")]
        public decimal Kolicina { get; set; }
        [JsonProperty("status")]
        public string? Status { get; set; }
        /// <summary>
        /// The item carries its own ArtikelNaziv next to ArtikelID, so a reader has the name
        /// without a separate lookup.
        /// </summary>
        [JsonProperty("artikelNaziv")]
        public string? ArtikelNaziv { get; set; }
        [JsonProperty("proizvodnoMestoID")]
        public int? ProizvodnoMestoID { get; set; }
        [JsonProperty("opomba")]
        public string? Opomba { get; set; }
        /// <summary>
        /// A plain bool, so a missing key reads as false.
        /// </summary>
        [JsonProperty("jePredjed")]
        public bool JePredjed { get; set; }
    }

    /// <summary>DTO za KDS obvestilo</summary>
    public class KdsObvestiloDTO
    {
        /// <summary>
        /// RacunID, PoslovalnicaID, NarociloID and DatumKreiranja are non-nullable. With
        /// Newtonsoft's defaults, a JSON null in any of them throws a JsonSerializationException,
        /// while a missing key leaves 0 or DateTime.MinValue.
        /// </summary>
        [JsonProperty("obvestiloID")]
        public int ObvestiloID { get; set; }
        [JsonProperty("racunID")]
        public int RacunID { get; set; }
        [JsonProperty("poslovalnicaID")]
        public int PoslovalnicaID { get; set; }
        [JsonProperty("blagajnaID")]
        public int? BlagajnaID { get; set; }
        [JsonProperty("narociloID")]
        public int NarociloID { get; set; }
        [JsonProperty("narociloPostavkaID")]
        public int? NarociloPostavkaID { get; set; }
        [JsonProperty("artikelID")]
        public int? ArtikelID { get; set; }
        [JsonProperty("proizvodnoMestoID")]
        public int? ProizvodnoMestoID { get; set; }
        [JsonProperty("tip")]
        public string Tip { get; set; }
        [JsonProperty("naslov")]
        public string? Naslov { get; set; }
        [JsonProperty("sporocilo")]
        public string? Sporocilo { get; set; }
        [JsonProperty("stevilkaNarocila")]
        public string? StevilkaNarocila { get; set; }
        [JsonProperty("oznakaMize")]
        public string? OznakaMize { get; set; }
        [JsonProperty("artikelNaziv")]
        public string? ArtikelNaziv { get; set; }
        /// <summary>
        /// Nullable here, unlike the decimal quantity on NarociloPostavkaDTO, so a notice without a
        /// quantity reads as null.
        /// </summary>
        [JsonProperty("kolicina")]
        public decimal? Kolicina { get; set; }
        [JsonProperty("datumKreiranja")]
        public DateTime DatumKreiranja { get; set; }
    }

    /// <summary>Telo za kreiranje naročila</summary>
    public class CreateNarociloDto
    {
        /// <summary>
        /// Both location ids are nullable and are written as null when unset under default
        /// settings.
        /// </summary>
        [JsonProperty("poslovalnicaID")]
        public int? PoslovalnicaID { get; set; }
        [JsonProperty("blagajnaID")]
        public int? BlagajnaID { get; set; }
        [JsonProperty("stevilkaNarocila")]
        public string? StevilkaNarocila { get; set; }
        [JsonProperty("tipNarocila")]
        public string? TipNarocila { get; set; }
        [JsonProperty("oznakaMize")]
        public string? OznakaMize { get; set; }
        [JsonProperty("gost")]
        public string? Gost { get; set; }
        [JsonProperty("opomba")]
        public string? Opomba { get; set; }
        [JsonProperty("opombaKuhinja")]
        public string? OpombaKuhinja { get; set; }
        [JsonProperty("natakarID")]
        public int? NatakarID { get; set; }
        /// <summary>
        /// Has no initializer, so it must be assigned before sending or it goes out as null.
        /// </summary>
        [JsonProperty("postavke")]
        public List<CreateNarociloPostavkaDto> Postavke { get; set; }
    }

    /// <summary>Postavka pri kreiranju naročila</summary>
    public class CreateNarociloPostavkaDto
    {
        /// <summary>
        /// Price, discount, tax rate and total are all supplied by the caller. Nothing here relates
        /// ZnesekSkupaj to Kolicina, Cena, Popust or StopnjaDDV.
        /// </summary>
        [JsonProperty("artikelID")]
        public int ArtikelID { get; set; }
        [JsonProperty("kolicina")]
        public decimal Kolicina { get; set; }
        [JsonProperty("cena")]
        public decimal Cena { get; set; }
        [JsonProperty("popust")]
        public decimal Popust { get; set; }
        [JsonProperty("stopnjaDDV")]
        public decimal StopnjaDDV { get; set; }
        [JsonProperty("znesekSkupaj")]
        public decimal ZnesekSkupaj { get; set; }
        [JsonProperty("jePredjed")]
        public bool JePredjed { get; set; }
        /// <summary>
        /// Defaults to an empty string rather than null, so a serialized item always carries a
        /// string under "opomba" unless the caller sets it to null.
        /// </summary>
        [JsonProperty("opomba")]
        public string Opomba { get; set; } = "";
    }
}

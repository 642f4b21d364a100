/*
 * Defines the JSON shapes, via Newtonsoft.Json, for a result wrapper, login, registration and
 * token refresh, articles and their groups, cash registers, point-of-sale receipts with line items
 * and payments, and FURS Slovenia fiscal settings. Each property's JsonProperty attribute fixes
 * its camelCase wire name, so a C# name can differ from the JSON key, as Token does for
 * "accessToken". Almost all types are plain property bags with no validation. The only logic is
 * ArtikelDTO.Slika, which turns the Base64 text received as "slika" into bytes each time it is
 * read.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LorlaNex.Services
{
    // ==================== GENERIC RESPONSE ====================

    public class ApiResponse<T>
    {
        /// <summary>
        /// Success and StatusCode are set independently. Nothing in the class keeps them
        /// consistent, so whoever fills the wrapper decides what they mean together.
        /// </summary>
        public bool Success { get; set; }
        public int StatusCode { get; set; }
        /// <summary>
        /// T is unconstrained, so T? adds nullability only for reference types. For
        /// ApiResponse&lt;int&gt;, an unset Data reads as 0, not null.
        /// </summary>
        public T? Data { get; set; }
        public string? ErrorMessage { get; set; }
        /// <summary>
        /// A separate flag beside Success. Readers must check it themselves, because it changes
        /// none of the other members.
        /// </summary>
        public bool IsOffline { get; set; }
    }

    public class SkupinaHierarhijaDTO
    {
        [JsonProperty("skupinaID")] public int SkupinaID { get; set; }
        [JsonProperty("sifra")] public string? Sifra { get; set; }
        [JsonProperty("naziv")] public string? Naziv { get; set; }
        [JsonProperty("opis")] public string? Opis { get; set; }
        /// <summary>
        /// A null ParentID is how a group at the top of the hierarchy can be represented. The class
        /// itself does not check this against JeGlavna.
        /// </summary>
        [JsonProperty("parentID")] public int? ParentID { get; set; }
        /// <summary>
        /// This is an int, not a bool, so callers compare it with numbers. JSON true or false is
        /// not the expected form here.
        /// </summary>
        [JsonProperty("jeGlavna")] public int JeGlavna { get; set; }
        [JsonProperty("steviloPodskupin")] public int SteviloPodskupin { get; set; }
    }

    public class ArtikelProizvodnoMestoDTO
    {
        [JsonProperty("povezavaID")] public int PovezavaID { get; set; }
        [JsonProperty("artikelID")] public int ArtikelID { get; set; }
        [JsonProperty("proizvodnoMestoID")] public int ProizvodnoMestoID { get; set; }
        /// <summary>
        /// A non-nullable bool, so an absent "jePrivzeto" key deserializes as false.
        /// </summary>
        [JsonProperty("jePrivzeto")] public bool JePrivzeto { get; set; }
        [JsonProperty("vrstniRed")] public int VrstniRed { get; set; }
    }

    public class LoginResponse
    {
        /// <summary>
        /// The JSON key is "accessToken" but the property is named Token. Renaming the property is
        /// harmless, while changing the attribute string breaks the mapping.
        /// </summary>
        [JsonProperty("accessToken")] public string? Token { get; set; }
        [JsonProperty("refreshToken")] public string? RefreshToken { get; set; }
        /// <summary>
        /// A non-nullable DateTime. If "potece" is missing from the JSON, it stays
        /// DateTime.MinValue rather than null.
        /// </summary>
        [JsonProperty("potece")] public DateTime Potece { get; set; }
        /// <summary>
        /// Nullable, so a login response without a "uporabnik" object still deserializes, and
        /// callers must check for null.
        /// </summary>
        [JsonProperty("uporabnik")] public UporabnikInfo? Uporabnik { get; set; }
    }

    public class UporabnikInfo
    {
        [JsonProperty("uporabnikID")] public int UporabnikID { get; set; }
        [JsonProperty("racunID")] public int RacunID { get; set; }
        /// <summary>
        /// Unlike UporabnikID and RacunID, this ID is nullable, so a user can come back with no
        /// branch assigned.
        /// </summary>
        [JsonProperty("poslovalnicaID")] public int? PoslovalnicaID { get; set; }
        [JsonProperty("email")] public string? Email { get; set; }
        [JsonProperty("ime")] public string? Ime { get; set; }
        [JsonProperty("priimek")] public string? Priimek { get; set; }
        [JsonProperty("vloga")] public string? Vloga { get; set; }
        [JsonProperty("poslovalnicaNaziv")] public string? PoslovalnicaNaziv { get; set; }
        [JsonProperty("nazivPodjetja")] public string? NazivPodjetja { get; set; }
        [JsonProperty("davcnaStevilka")] public string? DavcnaStevilka { get; set; }
        [JsonProperty("naslov")] public string? Naslov { get; set; }
        [JsonProperty("posta")] public string? Posta { get; set; }
        [JsonProperty("kraj")] public string? Kraj { get; set; }
        [JsonProperty("drzava")] public string? Drzava { get; set; }
        [JsonProperty("telefon")] public string? Telefon { get; set; }
    }

    // ==================== REGISTER RESPONSE ====================

    public class RegisterResponse
    {
        [JsonProperty("message")] public string? Message { get; set; }
        /// <summary>
        /// An int, so a missing "racunID" reads as 0, which cannot be told apart from an explicit
        /// 0.
        /// </summary>
        [JsonProperty("racunID")] public int RacunID { get; set; }
    }

    // ==================== REGISTER REQUEST ====================

    public class RegisterRequest
    {
        [JsonProperty("nazivPodjetja")] public string? NazivPodjetja { get; set; }
        [JsonProperty("email")] public string? Email { get; set; }
        /// <summary>
        /// Held as a plain string and serialized under "geslo" like any other field.
        /// </summary>
        [JsonProperty("geslo")] public string? Geslo { get; set; }
        [JsonProperty("ime")] public string? Ime { get; set; }
        [JsonProperty("priimek")] public string? Priimek { get; set; }
        [JsonProperty("paket")] public string? Paket { get; set; }
    }

    // ==================== TOKEN REFRESH RESPONSE ====================

    public class TokenRefreshResponse
    {
        /// <summary>
        /// Same key-to-property mapping as LoginResponse, so both responses fill Token and
        /// RefreshToken alike.
        /// </summary>
        [JsonProperty("accessToken")] public string? Token { get; set; }
        [JsonProperty("refreshToken")] public string? RefreshToken { get; set; }
        /// <summary>
        /// Like LoginResponse.Potece, a missing expiry leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty("potece")] public DateTime Potece { get; set; }
    }

    // ==================== ARTIKLI ====================

    public class ArtikelDTO
    {
        [JsonProperty("artikelID")] public int ArtikelID { get; set; }
        [JsonProperty("sifra")] public string? Sifra { get; set; }
        [JsonProperty("ean")] public string? EAN { get; set; }
        [JsonProperty("naziv")] public string? Naziv { get; set; }
        [JsonProperty("opis")] public string? Opis { get; set; }
        /// <summary>
        /// Prices and VAT rate are decimal here, while PosRacunResponse uses double for its
        /// amounts.
        /// </summary>
        [JsonProperty("prodajnaCena")] public decimal ProdajnaCena { get; set; }
        [JsonProperty("stopnjaDDV")] public decimal StopnjaDDV { get; set; }
        [JsonProperty("enotaMere")] public string? EnotaMere { get; set; }
        [JsonProperty("aktivno")] public bool Aktivno { get; set; }
        [JsonProperty("tipArtikla")] public string? TipArtikla { get; set; }
        /// <summary>
        /// Decimal, so fractional stock such as 2.5 units can be represented.
        /// </summary>
        [JsonProperty("kolicinaNaZalogi")] public decimal KolicinaNaZalogi { get; set; }
        [JsonProperty("skupinaProdajnaID")] public int? SkupinaProdajnaID { get; set; }
        /// <summary>
        /// Holds the raw "slika" text exactly as received. Slika below derives bytes from it.
        /// </summary>
        [JsonProperty("slika")] public string? SlikaBase64 { get; set; }

        /// <summary>
        /// Keeps the decoded bytes out of JSON, so serializing writes the image only once, as
        /// SlikaBase64. Having no setter, Slika is never filled from JSON either.
        /// </summary>
        [JsonIgnore]
        public byte[]? Slika
        {
            // Recomputed on every access with no caching, so each read decodes again and returns a
            // new array.
            get
            {
                // Null, empty and whitespace-only text all give null before any decoding is tried.
                if (string.IsNullOrWhiteSpace(SlikaBase64))
                    return null;

                // Trimming first means surrounding whitespace does not block the "data:" check.
                string content = SlikaBase64.Trim();

                // Strip data URI prefix
                int commaIndex = content.IndexOf(',');
                // The prefix is cut only when the text starts with "data:" (any case) and contains
                // a comma. For "data:image/png;base64,XYZ" everything after the first comma
                // remains. Text without "data:" is decoded whole, even if it contains a comma.
                if (content.StartsWith("data:", StringComparison.OrdinalIgnoreCase) && commaIndex >= 0)
                    content = content.Substring(commaIndex + 1);

                try
                {
                    // Throws FormatException on characters outside the Base64 alphabet or a bad
                    // padded length, which the catch below turns into null.
                    return Convert.FromBase64String(content);
                }
                catch
                {
                    // Every failure becomes null, so callers cannot tell a corrupt image from a
                    // missing one.
                    return null;
                }
            }
        }
    }

    public class CreateArtikelDto
    {
        /// <summary>
        /// Sifra appears only in the create shape. UpdateArtikelDto has no such property, so an
        /// update cannot carry a new code.
        /// </summary>
        [JsonProperty("sifra")] public string? Sifra { get; set; }
        [JsonProperty("ean")] public string? EAN { get; set; }
        [JsonProperty("naziv")] public string? Naziv { get; set; }
        [JsonProperty("opis")] public string? Opis { get; set; }
        [JsonProperty("skupinaNabavnaID")] public int? SkupinaNabavnaID { get; set; }
        [JsonProperty("skupinaProdajnaID")] public int? SkupinaProdajnaID { get; set; }
        /// <summary>
        /// A non-nullable int, so an unset unit is sent as 0 rather than omitted.
        /// </summary>
        [JsonProperty("enotaMereID")] public int EnotaMereID { get; set; }
        [JsonProperty("nabavnaCena")] public decimal NabavnaCena { get; set; }
        [JsonProperty("prodajnaCena")] public decimal ProdajnaCena { get; set; }
        [JsonProperty("stopnjaDDV")] public decimal StopnjaDDV { get; set; }
        /// <summary>
        /// MinZaloga, MaxZaloga and OptimalnaZaloga are sent as given. No ordering between them is
        /// checked here.
        /// </summary>
        [JsonProperty("minZaloga")] public decimal MinZaloga { get; set; }
        [JsonProperty("maxZaloga")] public decimal MaxZaloga { get; set; }
        [JsonProperty("optimalnaZaloga")] public decimal OptimalnaZaloga { get; set; }
    }

    public class UpdateArtikelDto
    {
        /// <summary>
        /// Every property is always serialized, so any field left unset goes out as 0, false or
        /// null rather than being skipped.
        /// </summary>
        [JsonProperty("ean")] public string? EAN { get; set; }
        [JsonProperty("naziv")] public string? Naziv { get; set; }
        [JsonProperty("opis")] public string? Opis { get; set; }
        [JsonProperty("skupinaNabavnaID")] public int? SkupinaNabavnaID { get; set; }
        [JsonProperty("skupinaProdajnaID")] public int? SkupinaProdajnaID { get; set; }
        [JsonProperty("enotaMereID")] public int EnotaMereID { get; set; }
        [JsonProperty("nabavnaCena")] public decimal NabavnaCena { get; set; }
        [JsonProperty("prodajnaCena")] public decimal ProdajnaCena { get; set; }
        [JsonProperty("stopnjaDDV")] public decimal StopnjaDDV { get; set; }
        [JsonProperty("minZaloga")] public decimal MinZaloga { get; set; }
        [JsonProperty("maxZaloga")] public decimal MaxZaloga { get; set; }
        [JsonProperty("optimalnaZaloga")] public decimal OptimalnaZaloga { get; set; }
        /// <summary>
        /// A non-nullable bool. An update built without setting it sends false.
        /// </summary>
        [JsonProperty("aktivno")] public bool Aktivno { get; set; }
    }

    public class IskanjeArtiklovDto
    {
        [JsonProperty("iskalniNiz")] public string? IskalniNiz { get; set; }
        [JsonProperty("skupinaNabavnaID")] public int? SkupinaNabavnaID { get; set; }
        [JsonProperty("skupinaProdajnaID")] public int? SkupinaProdajnaID { get; set; }
        /// <summary>
        /// Both flags default to false when left unset.
        /// </summary>
        [JsonProperty("samoAktivni")] public bool SamoAktivni { get; set; }
        [JsonProperty("samoNaZalogi")] public bool SamoNaZalogi { get; set; }
    }

    public class BlagajnaDTO
    {
        [JsonProperty("blagajnaID")] public int BlagajnaID { get; set; }
        [JsonProperty("sifraBlagajne")] public string? SifraBlagajne { get; set; }
        [JsonProperty("naziv")] public string? Naziv { get; set; }
        [JsonProperty("poslovalnicaID")] public int PoslovalnicaID { get; set; }
        [JsonProperty("aktivno")] public bool Aktivno { get; set; }
    }

    /// <summary>
    /// Carries no BlagajnaID and no Aktivno, unlike BlagajnaDTO, so only the branch, code and name
    /// are supplied.
    /// </summary>
    public class CreateBlagajnaDto
    {
        [JsonProperty("poslovalnicaID")] public int PoslovalnicaID { get; set; }
        [JsonProperty("sifraBlagajne")] public string? SifraBlagajne { get; set; }
        [JsonProperty("naziv")] public string? Naziv { get; set; }
    }

    public class CreatePosRacunDto
    {
        [JsonProperty("stevilkaRacuna")] public string? StevilkaRacuna { get; set; }
        [JsonProperty("poslovalnicaID")] public int PoslovalnicaID { get; set; }
        [JsonProperty("blagajnaID")] public int BlagajnaID { get; set; }
        /// <summary>
        /// Nullable, so an unset issue date is serialized as null.
        /// </summary>
        [JsonProperty("datumIzdaje")] public DateTime? DatumIzdaje { get; set; }
        /// <summary>
        /// Totals are supplied by the caller. Nothing here computes them from Postavke or Placila
        /// or checks that they agree.
        /// </summary>
        [JsonProperty("znesekSkupaj")] public decimal ZnesekSkupaj { get; set; }
        [JsonProperty("popust")] public decimal Popust { get; set; }
        [JsonProperty("placiloZnesek")] public decimal PlaciloZnesek { get; set; }
        [JsonProperty("status")] public string? Status { get; set; }
        [JsonProperty("strankaID")] public int? StrankaID { get; set; }
        [JsonProperty("mizaID")] public int? MizaID { get; set; }
        [JsonProperty("delavecID")] public int? DelavecID { get; set; }
        [JsonProperty("opomba")] public string? Opomba { get; set; }
        /// <summary>
        /// The fiscal fields from here to FursNaknadno are plain values. Their consistency, such as
        /// EOR being set only when JeFiskaliziran is true, is not enforced here.
        /// </summary>
        [JsonProperty("jeFiskaliziran")] public bool JeFiskaliziran { get; set; }
        [JsonProperty("zoi")] public string? ZOI { get; set; }
        [JsonProperty("eor")] public string? EOR { get; set; }
        [JsonProperty("qrVsebina")] public string? QRVsebina { get; set; }
        [JsonProperty("fursStatus")] public string? FursStatus { get; set; }
        [JsonProperty("fursNapaka")] public string? FursNapaka { get; set; }
        [JsonProperty("fursOkolje")] public string? FursOkolje { get; set; }
        [JsonProperty("fursNaknadno")] public bool FursNaknadno { get; set; }
        /// <summary>
        /// Both lists are nullable, so a receipt can be sent with null instead of an empty list.
        /// </summary>
        [JsonProperty("postavke")] public List<PosRacunPostavkaDto>? Postavke { get; set; }
        [JsonProperty("placila")] public List<PosRacunPlaciloDto>? Placila { get; set; }
    }

    public class PosRacunPostavkaDto
    {
        [JsonProperty("artikelID")] public int ArtikelID { get; set; }
        [JsonProperty("naziv")] public string? Naziv { get; set; }
        [JsonProperty("kolicina")] public decimal Kolicina { get; set; }
        [JsonProperty("cena")] public decimal Cena { get; set; }
        [JsonProperty("ddv")] public decimal DDV { get; set; }
        [JsonProperty("popust")] public decimal Popust { get; set; }
        /// <summary>
        /// Stored as sent rather than derived from Kolicina, Cena, DDV and Popust.
        /// </summary>
        [JsonProperty("znesekSkupaj")] public decimal ZnesekSkupaj { get; set; }
        [JsonProperty("opomba")] public string? Opomba { get; set; }
    }

    public class PosRacunPlaciloDto
    {
        [JsonProperty("nacinPlacilaID")] public int NacinPlacilaID { get; set; }
        [JsonProperty("znesek")] public decimal Znesek { get; set; }
        [JsonProperty("referencnaStevilka")] public string? ReferencnaStevilka { get; set; }
    }

    public class PosRacunResponse
    {
        [JsonProperty("posRacunID")] public int PosRacunID { get; set; }
        [JsonProperty("racunID")] public int RacunID { get; set; }
        [JsonProperty("poslovalnicaID")] public int PoslovalnicaID { get; set; }
        [JsonProperty("blagajnaID")] public int BlagajnaID { get; set; }
        [JsonProperty("stevilkaRacuna")] public string? StevilkaRacuna { get; set; }
        [JsonProperty("status")] public string? Status { get; set; }
        /// <summary>
        /// Amounts arrive as double here, while CreatePosRacunDto sends decimal. A value such as
        /// 0.1 becomes the nearest double, so exact comparisons between the two can fail.
        /// </summary>
        [JsonProperty("popust")] public double Popust { get; set; }
        [JsonProperty("znesekSkupaj")] public double ZnesekSkupaj { get; set; }
        [JsonProperty("placiloZnesek")] public double PlaciloZnesek { get; set; }
        [JsonProperty("datumIzdaje")] public DateTime? DatumIzdaje { get; set; }
        /// <summary>
        /// UporabnikID and UporabnikIme appear only on the response, not on the create shape.
        /// </summary>
        [JsonProperty("uporabnikID")] public int? UporabnikID { get; set; }
        [JsonProperty("uporabnikIme")] public string? UporabnikIme { get; set; }
        [JsonProperty("delavecID")] public int? DelavecID { get; set; }
        [JsonProperty("strankaID")] public int? StrankaID { get; set; }
        [JsonProperty("mizaID")] public int? MizaID { get; set; }
        [JsonProperty("jeFiskaliziran")] public bool JeFiskaliziran { get; set; }
        [JsonProperty("zoi")] public string? ZOI { get; set; }
        [JsonProperty("eor")] public string? EOR { get; set; }
        [JsonProperty("qrVsebina")] public string? QRVsebina { get; set; }
        [JsonProperty("fursStatus")] public string? FursStatus { get; set; }
        [JsonProperty("fursNapaka")] public string? FursNapaka { get; set; }
        [JsonProperty("fursOkolje")] public string? FursOkolje { get; set; }
        [JsonProperty("fursNaknadno")] public bool FursNaknadno { get; set; }
    }

    public class PosRacunDetailResponse
    {
        /// <summary>
        /// A receipt header and its lines and payments are grouped under separate keys, and any of
        /// the three may be null.
        /// </summary>
        [JsonProperty("racun")] public PosRacunResponse? Racun { get; set; }
        [JsonProperty("postavke")] public List<PosRacunDetailPostavkaDto>? Postavke { get; set; }
        [JsonProperty("placila")] public List<PosRacunDetailPlaciloDto>? Placila { get; set; }
    }

    public class PosRacunDetailPostavkaDto
    {
        [JsonProperty("postavkaID")] public int PostavkaID { get; set; }
        [JsonProperty("artikelID")] public int ArtikelID { get; set; }
        /// <summary>
        /// Line items here use the keys "artikelNaziv", "prodajnaCena" and "stopnjaDDV", where
        /// PosRacunPostavkaDto uses "naziv", "cena" and "ddv". The two line types therefore cannot
        /// stand in for each other in JSON.
        /// </summary>
        [JsonProperty("artikelNaziv")] public string? ArtikelNaziv { get; set; }
        [JsonProperty("artikelSifra")] public string? ArtikelSifra { get; set; }
        [JsonProperty("kolicina")] public decimal Kolicina { get; set; }
        [JsonProperty("prodajnaCena")] public decimal ProdajnaCena { get; set; }
        [JsonProperty("stopnjaDDV")] public decimal StopnjaDDV { get; set; }
        [JsonProperty("popust")] public decimal Popust { get; set; }
        [JsonProperty("znesekSkupaj")] public decimal ZnesekSkupaj { get; set; }
        [JsonProperty("opomba")] public string? Opomba { get; set; }
    }

    public class PosRacunDetailPlaciloDto
    {
        [JsonProperty("placiloID")] public int PlaciloID { get; set; }
        [JsonProperty("nacinPlacilaID")] public int NacinPlacilaID { get; set; }
        /// <summary>
        /// Payments carry a resolved method name beside the ID. PosRacunPlaciloDto, by contrast,
        /// has a ReferencnaStevilka that this type lacks.
        /// </summary>
        [JsonProperty("nacinPlacilaNaziv")] public string? NacinPlacilaNaziv { get; set; }
        [JsonProperty("znesek")] public decimal Znesek { get; set; }
    }

    // ==================== FURS SLOVENIJA ====================

    /// <summary>
    /// Celotna FURS konfiguracija - nastavitve, poslovni prostori in naprave
    /// </summary>
    public class FursSlovenijaSyncResponse
    {
        /// <summary>
        /// Settings, premises and devices arrive in one response. Each part is nullable and must be
        /// checked separately.
        /// </summary>
        [JsonProperty("settings")] public FursSlovenijaSettingsDTO? Settings { get; set; }
        [JsonProperty("premises")] public List<FursSlovenijaPremiseDTO>? Premises { get; set; }
        [JsonProperty("devices")] public List<FursSlovenijaDeviceDTO>? Devices { get; set; }
    }

    public class FursSlovenijaSettingsDTO
    {
        [JsonProperty("aktivno")] public bool Aktivno { get; set; }
        /// <summary>
        /// Okolje is free text. Nothing here restricts it to particular values.
        /// </summary>
        [JsonProperty("okolje")] public string? Okolje { get; set; }
        [JsonProperty("nacinStevilcenja")] public string? NacinStevilcenja { get; set; }
        [JsonProperty("davcnaStevilka")] public string? DavcnaStevilka { get; set; }
        /// <summary>PKCS#12 (.p12) certifikat v Base64 formatu</summary>
        [JsonProperty("certifikatP12Base64")] public string? CertifikatP12Base64 { get; set; }
        [JsonProperty("certifikatGeslo")] public string? CertifikatGeslo { get; set; }
        [JsonProperty("certifikatThumbprint")] public string? CertifikatThumbprint { get; set; }
        [JsonProperty("certifikatSubject")] public string? CertifikatSubject { get; set; }
        /// <summary>
        /// The validity bounds are both nullable. Nothing here compares them with the current time
        /// or with each other.
        /// </summary>
        [JsonProperty("certifikatVeljaOd")] public DateTime? CertifikatVeljaOd { get; set; }
        [JsonProperty("certifikatVeljaDo")] public DateTime? CertifikatVeljaDo { get; set; }
        /// <summary>
        /// A non-nullable bool, so a missing key reads as false.
        /// </summary>
        [JsonProperty("naknadnoPotrjevanje")] public bool NaknadnoPotrjevanje { get; set; }
    }

    public class FursSlovenijaPremiseDTO
    {
        [JsonProperty("oznaka")] public string? Oznaka { get; set; }
        [JsonProperty("naziv")] public string? Naziv { get; set; }
        [JsonProperty("poslovalnicaID")] public int? PoslovalnicaID { get; set; }
        /// <summary>
        /// Test and production registration are two independent flags, so a premise can hold either
        /// one, both or neither.
        /// </summary>
        [JsonProperty("prijavljenTest")] public bool PrijavljenTest { get; set; }
        [JsonProperty("prijavljenProdukcija")] public bool PrijavljenProdukcija { get; set; }
    }

    public class FursSlovenijaDeviceDTO
    {
        [JsonProperty("poslovalnicaID")] public int? PoslovalnicaID { get; set; }
        [JsonProperty("blagajnaID")] public int? BlagajnaID { get; set; }
        /// <summary>
        /// Devices point to a premise by its string label, not by a numeric ID. PoslovalnicaID and
        /// BlagajnaID are also nullable here.
        /// </summary>
        [JsonProperty("poslovniProstorOznaka")] public string? PoslovniProstorOznaka { get; set; }
        [JsonProperty("elektronskaNapravaOznaka")] public string? ElektronskaNapravaOznaka { get; set; }
        [JsonProperty("naziv")] public string? Naziv { get; set; }
    }

    /// <summary>
    /// Repeats a subset of the CreatePosRacunDto fields under the same JSON keys, without discount,
    /// status or fiscal result fields.
    /// </summary>
    public class FursPotrdiRacunRequest
    {
        [JsonProperty("stevilkaRacuna")] public string? StevilkaRacuna { get; set; }
        [JsonProperty("poslovalnicaID")] public int PoslovalnicaID { get; set; }
        [JsonProperty("blagajnaID")] public int BlagajnaID { get; set; }
        [JsonProperty("delavecID")] public int? DelavecID { get; set; }
        [JsonProperty("datumIzdaje")] public DateTime? DatumIzdaje { get; set; }
        [JsonProperty("znesekSkupaj")] public decimal ZnesekSkupaj { get; set; }
        [JsonProperty("placiloZnesek")] public decimal PlaciloZnesek { get; set; }
        /// <summary>
        /// Nullable like the other item lists, so null can be sent instead of an empty list.
        /// </summary>
        [JsonProperty("postavke")] public List<FursRacunPostavkaDto>? Postavke { get; set; }
    }
}

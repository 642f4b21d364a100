/*
 * Defines the rows of the POS's local SQLite store, mapped through sqlite-net attributes. There
 * are three kinds of row: cached copies of server reference data (articles, barcodes, payment
 * methods, customers, staff, price lists, happy hours, printers, warehouses), documents created
 * locally that wait for sync (orders, receipts, offline transactions, register closings), and
 * single-row session and login records. Parents and children are linked only by integer columns
 * such as NarociloLocalID or ZakljucekLocalID, not by foreign keys, so writers must keep those
 * links consistent and read the children separately. Locally created rows get an auto-increment
 * LocalID, with a nullable column for the server ID.
 */
using SQLite;

namespace LorlaNex.Models.LocalCache;

/// <summary>
/// Artikel cached v lokalni bazi
/// </summary>
[Table("ArtikliCache")]
public class ArtikelCache
{
    /// <summary>
    /// ArtikelID alone is the key, so an article is cached once whatever its RacunID or
    /// PoslovalnicaID. A second plain insert with the same ID conflicts; a replace overwrites the
    /// row.
    /// </summary>
    [PrimaryKey]
    public int ArtikelID { get; set; }

    [Indexed]
    public int RacunID { get; set; }

    [Indexed]
    public int PoslovalnicaID { get; set; }

    public string? Sifra { get; set; }

    /// <summary>
    /// Indexed so that a lookup by EAN on the article row avoids a table scan. More barcodes per
    /// article can be held as CrtneKodeCache rows that point to it by ArtikelID.
    /// </summary>
    [Indexed]
    public string? EAN { get; set; }

    public string? Naziv { get; set; }
    public string? Opis { get; set; }

    public int? SkupinaProdajnaID { get; set; }
    public int EnotaMereID { get; set; }

    public decimal ProdajnaCena { get; set; }
    public decimal StopnjaDDV { get; set; }

    public bool Aktivno { get; set; }
    public string? TipArtikla { get; set; }
    public DateTime DatumSinhronizacije { get; set; }
    public decimal KolicinaNaZalogi { get; set; }
    public int ProizvodnoMestoID { get; set; }
    /// <summary>
    /// Image bytes are stored inline, so selecting whole rows also loads every image.
    /// </summary>
    public byte[]? Slika { get; set; }
}

/// <summary>
/// Črtna koda cached v lokalni bazi
/// </summary>
[Table("CrtneKodeCache")]
public class CrtnaKodaCache
{
    /// <summary>
    /// Each row ties one EAN to an article, and several rows can share an ArtikelID. JePrimarna
    /// marks the primary one, but nothing here stops several rows from being flagged.
    /// </summary>
    [PrimaryKey]
    public int CrtnaKodaID { get; set; }

    [Indexed]
    public int ArtikelID { get; set; }

    [Indexed]
    public string? EAN { get; set; }

    /// <summary>
    /// Kolicina is nullable, so readers must handle codes with no quantity.
    /// </summary>
    public decimal? Kolicina { get; set; }
    public bool JePrimarna { get; set; }
}

/// <summary>
/// Način plačila cached v lokalni bazi
/// </summary>
[Table("NaciniPlacilCache")]
public class NacinPlacilaCache
{
    [PrimaryKey]
    public int NacinPlacilaID { get; set; }

    /// <summary>
    /// null! only silences nullability warnings. sqlite-net adds NOT NULL only for [NotNull], so a
    /// stored row can still hold null here.
    /// </summary>
    public string Sifra { get; set; } = null!;
    public string Naziv { get; set; } = null!;

    /// <summary>
    /// Classifies the method as cash or card, and says whether a reference must be captured. The
    /// reference ends up in the ReferencnaStevilka columns of payment rows.
    /// </summary>
    public bool JeGotovina { get; set; }
    public bool JeKartica { get; set; }
    public bool ZahtevaReferenco { get; set; }

    public bool Aktivno { get; set; }
    public int VrstniRed { get; set; }
}

/// <summary>
/// Stranka cached v lokalni bazi
/// </summary>
[Table("StrankeCache")]
public class StrankaCache
{
    /// <summary>
    /// The key is StrankaID alone; RacunID is indexed only so that rows can be filtered by account.
    /// </summary>
    [PrimaryKey]
    public int StrankaID { get; set; }

    [Indexed]
    public int RacunID { get; set; }

    public string? SifraStranke { get; set; }
    public string? Ime { get; set; }
    public string? Priimek { get; set; }
    public string? NazivPodjetja { get; set; }
    public string? Telefon { get; set; }
    public string? Email { get; set; }

    /// <summary>
    /// Both values are nullable, so a customer can have no default discount and no price group.
    /// </summary>
    public decimal? PrivzetiPopust { get; set; }
    public int? CenovnaSkupinaID { get; set; }
    public DateTime DatumSinhronizacije { get; set; }
}

/// <summary>
/// Blagajna cached v lokalni bazi
/// </summary>
[Table("BlagajneCache")]
public class BlagajnaCache
{
    [PrimaryKey]
    public int BlagajnaID { get; set; }

    public string? SifraBlagajne { get; set; }
    public string? Naziv { get; set; }
    public string? RegistrskaStevilka { get; set; }

    /// <summary>
    /// Nullable, so a register can be cached without a certificate date.
    /// </summary>
    public DateTime? VeljavnostCertifikata { get; set; }
    public bool Aktivno { get; set; }
}

/// <summary>
/// Offline transakcija - čaka na sinhronizacijo
/// </summary>
[Table("OfflineTransakcije")]
public class OfflineTransakcija
{
    /// <summary>
    /// SQLite assigns LocalID on insert. POSRacunID is nullable and indexed, so a queued row can be
    /// found by its server receipt ID once one is set.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    public int LocalID { get; set; }

    [Indexed]
    public int? POSRacunID { get; set; }

    public int RacunID { get; set; }
    public int PoslovalnicaID { get; set; }
    public int BlagajnaID { get; set; }
    public int UporabnikID { get; set; }

    public string StevilkaRacuna { get; set; } = null!;
    public DateTime DatumIzdaje { get; set; }

    /// <summary>
    /// These totals are kept as plain columns beside the JSON payloads, so the queue can be listed
    /// without deserialising anything. They are separate copies, and writers must keep them in step
    /// with RacunJSON.
    /// </summary>
    public decimal ZnesekSkupaj { get; set; }
    public decimal Popust { get; set; }
    public decimal PlaciloZnesek { get; set; }
    public decimal Vracilo { get; set; }

    /// <summary>
    /// Serializiran DTO za POST /api/PosRacuni
    /// </summary>
    public string RacunJSON { get; set; } = null!;

    /// <summary>
    /// Serializiran JSON array postavk
    /// </summary>
    public string PostavkeJSON { get; set; } = null!;

    /// <summary>
    /// Serializiran JSON array plačil
    /// </summary>
    public string PlacilaJSON { get; set; } = null!;

    // Status tracking
    public string Status { get; set; } = null!;
    /// <summary>
    /// ErrorMessage and DatumSinhronizacije are nullable, so a pending row that has neither failed
    /// nor synced can leave them empty.
    /// </summary>
    public string? ErrorMessage { get; set; }
    public DateTime DatumKreiranja { get; set; }
    public DateTime? DatumSinhronizacije { get; set; }
}

/// <summary>
/// Prostor/lokacija v gostinskem lokalu (terasa, notranjost, vrt...)
/// </summary>
[Table("Prostori")]
public class Prostor
{
    /// <summary>
    /// ProstorID is generated by SQLite; Miza rows refer back to it through their ProstorID.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    public int ProstorID { get; set; }
    public int PoslovalnicaID { get; set; }
    public string Naziv { get; set; } = null!;
    public string? TipProstora { get; set; }
    public int VrstniRed { get; set; }
    /// <summary>
    /// A new area starts active and is stamped with the local time at which the object was built.
    /// Rows read back carry their stored values instead.
    /// </summary>
    public bool JeAktiven { get; set; } = true;
    public DateTime DatumKreiranja { get; set; } = DateTime.Now;
}

/// <summary>
/// Miza v prostoru
/// </summary>
[Table("Mize")]
public class Miza
{
    [PrimaryKey, AutoIncrement]
    public int MizaID { get; set; }
    /// <summary>
    /// Ties the table to its area; PoslovalnicaID is repeated here, so branch queries need no join.
    /// </summary>
    public int ProstorID { get; set; }
    public int PoslovalnicaID { get; set; }
    public string Oznaka { get; set; } = null!;
    public int PozicijaX { get; set; }
    public int PozicijaY { get; set; }
    /// <summary>
    /// A new table defaults to 4 seats and Status "Prosto". Status is free text, so other values
    /// are not checked here.
    /// </summary>
    public int Kapaciteta { get; set; } = 4;
    public string Status { get; set; } = "Prosto";
    public bool JeAktivna { get; set; } = true;
    public DateTime DatumKreiranja { get; set; } = DateTime.Now;
}

/// <summary>
/// Delavec cached lokalno
/// </summary>
[Table("DelavciCache")]
public class DelavecCache
{
    /// <summary>
    /// The key is DelavecID. PoslovalnicaID is nullable, so a worker row can be cached without a
    /// branch.
    /// </summary>
    [PrimaryKey]
    public int DelavecID { get; set; }
    public int RacunID { get; set; }
    public int? PoslovalnicaID { get; set; }
    public string? SifraDelavca { get; set; }
    public string? Ime { get; set; }
    public string? Priimek { get; set; }
    public string? Vloga { get; set; }
    public string? PIN { get; set; }
    public bool Aktivno { get; set; }
    public DateTime DatumSinhronizacije { get; set; }
}

/// <summary>
/// JWT Session info - za POS modul
/// </summary>
[Table("SessionInfo")]
public class SessionInfo
{
    [PrimaryKey]
    public int Id { get; set; } = 1; // Single row table

    /// <summary>
    /// In sqlite-net, MaxLength shapes the column declaration only; SQLite itself does not enforce
    /// text length.
    /// </summary>
    [MaxLength(50)]
    public string? Username { get; set; }

    [MaxLength(255)]
    public string? Token { get; set; }

    [MaxLength(500)]
    public string? RefreshToken { get; set; }

    /// <summary>
    /// Non-nullable, so an instance that never had this set reads DateTime.MinValue.
    /// </summary>
    public DateTime TokenExpires { get; set; }

    /// <summary>
    /// RacunID iz JWT claimov
    /// </summary>
    public int RacunID { get; set; }

    /// <summary>
    /// PoslovalnicaID iz JWT claimov
    /// </summary>
    public int PoslovalnicaID { get; set; }

    /// <summary>
    /// UporabnikID iz JWT claimov
    /// </summary>
    public int UporabnikID { get; set; }

    /// <summary>
    /// BlagajnaID iz JWT claimov (opcijsko)
    /// </summary>
    public int? BlagajnaID { get; set; }

    /// <summary>
    /// Nullable, unlike TokenExpires, so a session row can exist before a login time is recorded.
    /// </summary>
    public DateTime? DatumPrijave { get; set; }

    // Company info - od admina
    public string? NazivPodjetja { get; set; }
    public string? NaslovPodjetja { get; set; }
    public string? DavcnaPodjetja { get; set; }
}

/// <summary>
/// Cache za nastavitve
/// </summary>
[Table("NastavitveCache")]
public class NastavitveCache
{
    /// <summary>
    /// A key-value table keyed by setting name, so each name appears at most once and a replace
    /// overwrites it.
    /// </summary>
    [PrimaryKey]
    public string Kljuc { get; set; } = null!;

    public string? Vrednost { get; set; }
}

/// <summary>
/// Nastavitve aplikacije (nov model)
/// </summary>
[Table("Nastavitve")]
public class Nastavitev
{
    /// <summary>
    /// Same key-value shape as NastavitveCache, with a description and a change time.
    /// DatumSpremembe is non-nullable and reads DateTime.MinValue if never set.
    /// </summary>
    [PrimaryKey]
    public string Kljuc { get; set; } = null!;

    public string? Vrednost { get; set; }
    public string? Opis { get; set; }
    public DateTime DatumSpremembe { get; set; }
}

/// <summary>
/// Info o trenutni prijavi
/// </summary>
[Table("Prijava")]
public class PrijavaInfo
{
    [PrimaryKey]
    public int Id { get; set; } = 1;  // Only one login record

    // Uporabnik
    public string? Email { get; set; }
    public string? Token { get; set; }
    public string? RefreshToken { get; set; }
    public DateTime TokenPotece { get; set; }
    public DateTime DatumPrijave { get; set; }
    public DateTime? DatumOdjave { get; set; }
    /// <summary>
    /// JeVeljavna is a stored flag that does not depend on the computed JePrijavljen, and nothing
    /// here keeps the two in agreement.
    /// </summary>
    public bool JeVeljavna { get; set; }

    // Uporabnik iz UporabnikDTO
    public int UporabnikID { get; set; }
    public string? Ime { get; set; }
    public string? Priimek { get; set; }
    public string? Vloga { get; set; }

    // RacunID = Firma
    public int RacunID { get; set; }
    public string? NazivPodjetja { get; set; }
    public string? DavcnaStevilka { get; set; }
    public string? NaslovPodjetja { get; set; }
    public string? PostaPodjetja { get; set; }
    public string? KrajPodjetja { get; set; }
    public string? DrzavaPodjetja { get; set; }
    public string? TelefonPodjetja { get; set; }
    public string? EmailPodjetja { get; set; }

    // Poslovalnica
    public int? PoslovalnicaID { get; set; }
    public string? PoslovalnicaSifra { get; set; }
    public string? PoslovalnicaNaziv { get; set; }
    public string? PoslovalnicaNaslov { get; set; }
    public string? PoslovalnicaPosta { get; set; }
    public string? PoslovalnicaKraj { get; set; }
    public string? PoslovalnicaTelefon { get; set; }
    public string? PoslovalnicaDavcna { get; set; }

    // Blagajna
    public int? BlagajnaID { get; set; }
    public string? BlagajnaSifra { get; set; }
    public string? BlagajnaNaziv { get; set; }
    public string? BlagajnaRegistrska { get; set; }

    /// <summary>
    /// [Ignore] keeps these computed properties out of the table. The result is true only for a
    /// non-empty Token whose expiry is later than local DateTime.Now, so a token expiring exactly
    /// now counts as logged out.
    /// </summary>
    [Ignore]
    public bool JePrijavljen => !string.IsNullOrEmpty(Token) && TokenPotece > DateTime.Now;

    /// <summary>
    /// Null parts become empty strings but the space stays, so Ime "A" with a null Priimek gives "A
    /// ".
    /// </summary>
    [Ignore]
    public string PolnoIme => $"{Ime} {Priimek}";

    /// <summary>
    /// For example, "Main 1", "1000" and "City" give "Main 1, 1000 City"; with all three null the
    /// result is ", ".
    /// </summary>
    [Ignore]
    public string NaslovFirme => $"{NaslovPodjetja}, {PostaPodjetja} {KrajPodjetja}";
}

/// <summary>
/// Sync log
/// </summary>
[Table("SyncLog")]
public class SyncLog
{
    [PrimaryKey, AutoIncrement]
    public int LogID { get; set; }

    /// <summary>
    /// Tip entitete ki je bila sinhronizirana: SkupineArtiklov, Artikli, CrtneKode, NaciniPlacil, Stranke, SMTP
    /// </summary>
    public string TipEntitete { get; set; } = null!;

    /// <summary>
    /// Nullable, so an entry can record an outcome without a count; Uspeh and Sporocilo carry that
    /// outcome.
    /// </summary>
    public int? SteviloSinhroniziranih { get; set; }
    public bool Uspeh { get; set; }
    public string? Sporocilo { get; set; }
    public DateTime Datum { get; set; }
}

/// <summary>
/// Skupina artiklov cached v lokalni bazi
/// </summary>
[Table("KategorijeCache")]
public class SkupinaArtiklovProdajnaCache
{
    /// <summary>
    /// Stored in table KategorijeCache. ArtikelCache.SkupinaProdajnaID points to this key, and the
    /// nullable ParentID can link one group to another.
    /// </summary>
    [PrimaryKey]
    public int SkupinaProdajnaID { get; set; }

    public string Sifra { get; set; } = null!;
    public string Naziv { get; set; } = null!;

    public int? ParentID { get; set; }

    public bool Aktivno { get; set; }
    public int VrstniRed { get; set; }
    public DateTime DatumSinhronizacije { get; set; }
}

/// <summary>
/// Cenik cached v lokalni bazi
/// </summary>
[Table("CenikiCache")]
public class CenikCache
{
    /// <summary>
    /// The key is a local auto-increment, so CenikID can repeat across rows. A price is scoped by
    /// ArtikelID plus the nullable PoslovalnicaID, CenovnaSkupinaID and StrankaID.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    public int LocalID { get; set; }

    public int CenikID { get; set; }
    public int ArtikelID { get; set; }

    public int? PoslovalnicaID { get; set; }
    public int? CenovnaSkupinaID { get; set; }
    public int? StrankaID { get; set; }

    public decimal Cena { get; set; }

    public DateTime VeljavnostOd { get; set; }
    /// <summary>
    /// Nullable, so a price can have a start date with no end date.
    /// </summary>
    public DateTime? VeljavnostDo { get; set; }

    public bool Aktivno { get; set; }
    public DateTime DatumSinhronizacije { get; set; }
}

/// <summary>
/// Happy Hour cached v lokalni bazi
/// </summary>
[Table("HappyHourCache")]
public class HappyHourCache
{
    [PrimaryKey]
    public int HappyHourID { get; set; }

    public string Naziv { get; set; } = null!;

    /// <summary>
    /// DanVTednu is nullable. UraOd and UraDo are times of day held as TimeSpan values.
    /// </summary>
    public int? DanVTednu { get; set; }
    public TimeSpan UraOd { get; set; }
    public TimeSpan UraDo { get; set; }

    /// <summary>
    /// TipPopusta is free text that decides how VrednostPopusta is read; no values are constrained
    /// here.
    /// </summary>
    public string TipPopusta { get; set; } = null!;
    public decimal VrednostPopusta { get; set; }

    /// <summary>
    /// HappyHourArtikliCache and HappyHourBlagajneCache link a happy hour to particular articles
    /// and registers through HappyHourID.
    /// </summary>
    public bool ZaVseArtikle { get; set; }
    public bool ZaVseBlagajne { get; set; }

    public bool Aktivno { get; set; }
    public DateTime DatumSinhronizacije { get; set; }
}

/// <summary>
/// Happy Hour artikli relation
/// </summary>
[Table("HappyHourArtikliCache")]
public class HappyHourArtikelCache
{
    /// <summary>
    /// These are plain link rows with a local key, and nothing here prevents the same pair from
    /// being stored twice.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    public int LocalID { get; set; }

    public int HappyHourID { get; set; }
    public int ArtikelID { get; set; }
}

/// <summary>
/// Happy Hour blagajne relation
/// </summary>
[Table("HappyHourBlagajneCache")]
public class HappyHourBlagajnaCache
{
    /// <summary>
    /// Same link-row shape as the article relation, here pairing a happy hour with a register.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    public int LocalID { get; set; }

    public int HappyHourID { get; set; }
    public int BlagajnaID { get; set; }
}

/// <summary>
/// Lokalno naročilo pred fiskalizacijo - za tisk na izdajno mesto
/// </summary>
[Table("NarocilaLokalno")]
public class NarociloLokalno
{
    /// <summary>
    /// Child item and payment rows point at this LocalID through NarociloLocalID, which stays valid
    /// whether or not a server ID has been stored.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    public int LocalID { get; set; }

    public int? NarociloID { get; set; } // Server ID po POST

    public int RacunID { get; set; }
    public int PoslovalnicaID { get; set; }
    public int BlagajnaID { get; set; }

    public int? DelavecID { get; set; } // Natakar/Oseba
    /// <summary>
    /// Names are stored beside the nullable IDs, so an order row can be shown or printed without
    /// further lookups.
    /// </summary>
    public string? DelavecIme { get; set; }

    public int? MizaID { get; set; }
    public string? MizaOznaka { get; set; }

    public string StevilkaNarocila { get; set; } = null!;
    public string? Gost { get; set; }
    public string? Opomba { get; set; }
    public string? OpombaKuhinja { get; set; }

    /// <summary>
    /// These totals are stored rather than computed from Postavke, so writers must keep them
    /// consistent with the item rows.
    /// </summary>
    public decimal ZnesekSkupaj { get; set; }
    public decimal ZnesekPopust { get; set; }
    public decimal ZnesekPlacilo { get; set; }

    /// <summary>
    /// JePlacano, JeSinhronizirano and JeNatisnjeno are independent flags; each starts false.
    /// </summary>
    public bool JePlacano { get; set; }
    public bool JeSinhronizirano { get; set; }
    public bool JeNatisnjeno { get; set; }

    public string TipNarocila { get; set; } = "Lokal"; // Lokal, ZaVzeti, DostavaNaDom
    /// <summary>
    /// Defaults to "Novo" for a new order; it is free text, not checked here.
    /// </summary>
    public string Status { get; set; } = "Novo";

    public DateTime DatumKreiranja { get; set; } = DateTime.Now;
    public DateTime? DatumSpremembe { get; set; }

    /// <summary>
    /// [Ignore] keeps Postavke and Placila out of the table. They start null and must be filled
    /// from the child tables by NarociloLocalID before use.
    /// </summary>
    [Ignore]
    public List<NarociloPostavkaLokalno> Postavke { get; set; } = null!;

    [Ignore]
    public List<NarociloPlaciloLokalno> Placila { get; set; } = null!;
}

/// <summary>
/// Postavka na naročilu - splitana glede na ProizvodnoMestoID
/// </summary>
[Table("NarocilaPostavkeLokalno")]
public class NarociloPostavkaLokalno
{
    [PrimaryKey, AutoIncrement]
    public int LocalID { get; set; }

    /// <summary>
    /// Points at the parent NarociloLokalno.LocalID; the server ID is held separately.
    /// </summary>
    public int NarociloLocalID { get; set; }
    public int? NarociloPostavkaID { get; set; } // Server ID po POST

    public int ArtikelID { get; set; }
    public string ArtikelNaziv { get; set; } = null!;

    public decimal Kolicina { get; set; }
    public decimal Cena { get; set; }
    public decimal Popust { get; set; }
    public decimal StopnjaDDV { get; set; }

    public string? Opomba { get; set; }
    public bool JePredjed { get; set; }
    public int ZaporednaSt { get; set; }

    /// <summary>
    /// A new line defaults to production place 1 and status "Novo".
    /// </summary>
    public int? ProizvodnoMestoID { get; set; } = 1;
    public string Status { get; set; } = "Novo";

    /// <summary>
    /// Here Popust is a percentage, unlike CartItem where a positive Popust is an amount; for
    /// example, 2 × 5 × (1 − 10/100) = 9.
    /// </summary>
    [Ignore]
    public decimal Skupaj => Kolicina * Cena * (1 - Popust / 100);

    /// <summary>
    /// The same contained-VAT extraction as CartItem, but without a guard for a zero rate; at rate
    /// 0 it yields Skupaj − Skupaj = 0.
    /// </summary>
    [Ignore]
    public decimal DDV => Skupaj - (Skupaj / (1 + StopnjaDDV / 100));
}

/// <summary>
/// Artikel - Proizvodno mesto mapping (relacija 1:N)
/// Določa na katerem proizvodnem mestu se pripravlja artikel
/// </summary>
public class ArtikelProizvodnoMestoCache
{
    /// <summary>
    /// There is no Table attribute, so sqlite-net names the table after the class. PovezavaID is
    /// indexed but not unique, and JePrivzeto with VrstniRed marks and orders an article's several
    /// places.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    public int LocalID { get; set; }

    [Indexed]
    public int PovezavaID { get; set; }
    public int ArtikelID { get; set; }
    public int ProizvodnoMestoID { get; set; }
    public bool JePrivzeto { get; set; }
    public int VrstniRed { get; set; }

    /// <summary>
    /// Names copied from the article and the place, so a row can be shown without joining.
    /// </summary>
    public string? ArtikelNaziv { get; set; }
    public string? MestoNaziv { get; set; }

    public DateTime DatumSinhronizacije { get; set; }
}

/// <summary>
/// Plačilo za naročilo
/// </summary>
[Table("NarocilaPlacilaLokalno")]
public class NarociloPlaciloLokalno
{
    [PrimaryKey, AutoIncrement]
    public int LocalID { get; set; }

    /// <summary>
    /// Points at NarociloLokalno.LocalID; a new payment defaults its DatumPlacila to the local
    /// construction time.
    /// </summary>
    public int NarociloLocalID { get; set; }

    public int NacinPlacilaID { get; set; }
    public string NacinPlacilaNaziv { get; set; } = null!;
    public decimal Znesek { get; set; }
    public string? ReferencnaStevilka { get; set; }
    public DateTime DatumPlacila { get; set; } = DateTime.Now;
}

/// <summary>
/// Proizvodno mesto cached lokalno - place kjer se priprava hrana/pijača
/// </summary>
public class ProizvodnoMestoCache
{
    /// <summary>
    /// Has no Table attribute, so the table takes the class name; the key is the server's
    /// ProizvodnoMestoID.
    /// </summary>
    [PrimaryKey]
    public int ProizvodnoMestoID { get; set; }

    public string Sifra { get; set; } = null!;
    public string Naziv { get; set; } = null!;
    public string TipMesta { get; set; } = null!; // Bar, Kuhinja, Hodnik, Slascicarna, ostalo

    public bool JeAktivno { get; set; }

    public DateTime DatumSinhronizacije { get; set; }
}

/// <summary>
/// Tiskalnik cached lokalno - konfiguracija tiskalnikov za POS
/// </summary>
public class TiskalnikCache
{
    /// <summary>
    /// Has no Table attribute either. IpNaslov, Port and UsbPort are all nullable, so a printer row
    /// can carry network details, a USB port, or both.
    /// </summary>
    [PrimaryKey]
    public int TiskalnikID { get; set; }

    public string Naziv { get; set; } = null!;
    public string TipTiskalnika { get; set; } = null!; // ESCPOS, Samsung, Bixolon, ostalo
    public string? IpNaslov { get; set; }
    public int? Port { get; set; }
    public string? UsbPort { get; set; }

    public bool JeAktiven { get; set; }

    public DateTime DatumSinhronizacije { get; set; }
}

/// <summary>
/// Proizvodno mesto - Tiskalnik mapping (relacija N:M)
/// Ena kuhinja lahko ima več tiskalnikov, en tiskalnik lahko služi več mestom
/// </summary>
public class ProizvodnoMestoTiskalnikCache
{
    /// <summary>
    /// Both IDs are indexed so that links can be looked up from either side. JePrivzet marks a
    /// default printer and VrstniRed orders the printers of one place.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    public int ID { get; set; }

    [Indexed]
    public int ProizvodnoMestoID { get; set; }

    [Indexed]
    public int TiskalnikID { get; set; }

    public bool JePrivzet { get; set; }
    public int VrstniRed { get; set; }

    public DateTime DatumSinhronizacije { get; set; }
}

/// <summary>
/// Lokalni POS račun - za offline rad in tisk
/// </summary>
[Table("PosRacuniLokalno")]
public class PosRacunLokalno
{
    /// <summary>
    /// Item and payment rows refer to this LocalID through PosRacunLocalID. PosRacunID stays
    /// separate and nullable.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    public int LocalID { get; set; }

    public int? PosRacunID { get; set; } // Server ID po sinhronizaciji

    public int RacunID { get; set; }
    public int PoslovalnicaID { get; set; }
    public int BlagajnaID { get; set; }

    public string StevilkaRacuna { get; set; } = null!;
    public DateTime DatumIzdaje { get; set; } = DateTime.Now;
    public decimal ZnesekSkupaj { get; set; }
    public decimal Popust { get; set; }
    public decimal PlaciloZnesek { get; set; }

    public int? StrankaID { get; set; }
    public int? MizaID { get; set; }
    public string? MizaOznaka { get; set; }
    public int? DelavecID { get; set; }
    public string? DelavecIme { get; set; }

    /// <summary>
    /// Sync and fiscalisation are tracked as separate flags, so a receipt can be synced without
    /// being fiscalised, or the other way round.
    /// </summary>
    public bool JeSinhronizirano { get; set; }
    public bool JeFiskaliziran { get; set; }

    /// <summary>
    /// ZOI, EOR and QRVsebina are nullable text, so a receipt can be stored before these values
    /// exist.
    /// </summary>
    public string? ZOI { get; set; }
    public string? EOR { get; set; }
    public string? QRVsebina { get; set; }

    /// <summary>
    /// The FURS status, error and environment are nullable text; FursNaknadno is a separate stored
    /// flag.
    /// </summary>
    public string? FursStatus { get; set; }
    public string? FursNapaka { get; set; }
    public string? FursOkolje { get; set; }
    public bool FursNaknadno { get; set; }

    public string? Opomba { get; set; }
    /// <summary>
    /// Has no default, so a new receipt starts with 0 copies.
    /// </summary>
    public int Kopije { get; set; }

    /// <summary>
    /// A new receipt defaults to status "Izdan".
    /// </summary>
    public string Status { get; set; } = "Izdan";
    public DateTime? DatumSpremembe { get; set; }
    public DateTime DatumKreiranja { get; set; } = DateTime.Now;

    /// <summary>
    /// [Ignore] keeps these lists out of the table. They start null and must be loaded from the
    /// child tables by PosRacunLocalID.
    /// </summary>
    [Ignore]
    public List<PosRacunPostavkaLokalno> Postavke { get; set; } = null!;

    [Ignore]
    public List<PosRacunPlaciloLokalno> Placila { get; set; } = null!;
}

/// <summary>
/// Postavka lokalnega POS računa
/// </summary>
[Table("PosRacuniPostavkeLokalno")]
public class PosRacunPostavkaLokalno
{
    [PrimaryKey, AutoIncrement]
    public int LocalID { get; set; }

    /// <summary>
    /// Points at PosRacunLokalno.LocalID.
    /// </summary>
    public int PosRacunLocalID { get; set; }

    public int ArtikelID { get; set; }
    public string ArtikelNaziv { get; set; } = null!;
    public decimal Kolicina { get; set; }
    public decimal Cena { get; set; }
    public decimal Popust { get; set; }
    public decimal StopnjaDDV { get; set; }

    /// <summary>
    /// Stored rather than computed, unlike NarociloPostavkaLokalno.Skupaj, so the value written is
    /// exactly what is read back.
    /// </summary>
    public decimal ZnesekSkupaj { get; set; }
    public string? Opomba { get; set; }
    public int ZaporednaSt { get; set; }
}

/// <summary>
/// Plačilo lokalnega POS računa
/// </summary>
[Table("PosRacuniPlacilaLokalno")]
public class PosRacunPlaciloLokalno
{
    [PrimaryKey, AutoIncrement]
    public int LocalID { get; set; }

    /// <summary>
    /// Points at PosRacunLokalno.LocalID; DatumPlacila defaults to the local construction time.
    /// </summary>
    public int PosRacunLocalID { get; set; }

    public int NacinPlacilaID { get; set; }
    public string NacinPlacilaNaziv { get; set; } = null!;
    public decimal Znesek { get; set; }
    public string? ReferencnaStevilka { get; set; }
    public DateTime DatumPlacila { get; set; } = DateTime.Now;
}

/// <summary>
/// Stevilcenje računov - lokalno zaporedje po poslovalnici, blagajni in letu
/// </summary>
[Table("Stevilcenje")]
public class Stevilcenje
{
    /// <summary>
    /// Only ID is a key, so nothing here prevents two rows for the same PoslovalnicaID, BlagajnaID
    /// and Leto. A counter is found by that combination.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    public int ID { get; set; }

    /// <summary>Poslovalnice</summary>
    public int PoslovalnicaID { get; set; }

    /// <summary>Blagajne</summary>
    public int BlagajnaID { get; set; }    

    /// <summary>Letnica (2 cifri, npr 26 za 2026)</summary>
    public int Leto { get; set; }

    /// <summary>Zaporedna številka - reset na 0 ob spremembi leta</summary>
    public int Zaporedna { get; set; }
}

/// <summary>
/// Dnevna menjalnina - maloprodajna za začetek dneva natakarja
/// </summary>
[Table("Menjalnina")]
public class Menjalnina
{
    [PrimaryKey, AutoIncrement]
    public int ID { get; set; }

    /// <summary>Natakar (ime osebe/trgovca)</summary>
    public string? Natakar { get; set; }

    /// <summary>Datum in čas začetka dneva</summary>
    public DateTime Datum { get; set; }

    /// <summary>Skupna menjalnina v evrih</summary>
    public decimal MenjalninaZnesek { get; set; }

    /// <summary>Delež gotovine</summary>
    public decimal Gotovina { get; set; }

    /// <summary>Delež kartice</summary>
    public decimal Kartica { get; set; }

    /// <summary>Delež drugo (voucher, e-račun, itd)</summary>
    public decimal Drugo { get; set; }

    /// <summary>Znesek za vrniti stranki (ostalo)</summary>
    public decimal ZaVrniti { get; set; }

    /// <summary>
    /// Non-nullable, so an unconfirmed row holds DateTime.MinValue unless a value is set.
    /// </summary>
    public DateTime DatumPotrditve { get; set; }

    /// <summary>Status: Nepotrjeno, V_pregledu, Potrjeno, Arhivirano</summary>
    public string Status { get; set; } = "Nepotrjeno";

    /// <summary>
    /// A new row is stamped with the local construction time; Status starts at "Nepotrjeno".
    /// </summary>
    public DateTime DatumKreiranja { get; set; } = DateTime.Now;
}

/// <summary>
/// Lokalni artikel skladišče za POS - offline cache
/// </summary>
[Table("ZalogaLokalno")]
public class ZalogaLokalno
{
    /// <summary>
    /// The key is local, so the same SkladisceID and ArtikelID pair can appear more than once.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    public int LocalID { get; set; }

    public int SkladisceID { get; set; }
    public int ArtikelID { get; set; }
    public string ArtikelNaziv { get; set; } = null!;
    public string? EAN { get; set; }

    /// <summary>
    /// Trenutna zaloga artikla
    /// </summary>
    public decimal KolicinaNaZalogi { get; set; }
    /// <summary>
    /// Kept as its own column beside KolicinaNaZalogi; nothing here derives one from the other.
    /// </summary>
    public decimal RazpolozljivaKolicina { get; set; }
    public decimal MinZaloga { get; set; }
    public decimal OptimalnaZaloga { get; set; }
    public DateTime DatumSinhronizacije { get; set; }
}

/// <summary>
/// Artikel za nabavo/sprejem zaloge lokal (POS offline cache)
/// </summary>
[Table("NabavniArtikliCache")]
public class NabavniArtikelCache
{
    /// <summary>
    /// Keyed by the server ArtikelID, separately from ArtikelCache, and holds purchase and sale
    /// prices together.
    /// </summary>
    [PrimaryKey]
    public int ArtikelID { get; set; }
    public string? Sifra { get; set; }
    public string? EAN { get; set; }
    public string Naziv { get; set; } = null!;
    public string? EnotaMere { get; set; }
    public decimal NabavnaCena { get; set; }
    public decimal ProdajnaCena { get; set; }
    public decimal StopnjaDDV { get; set; }
    public bool Aktivno { get; set; }
    public DateTime DatumSinhronizacije { get; set; }
}

/// <summary>
/// Predloga za opombe — clickable buttons pri vnosu naročila
/// </summary>
[Table("OpombePredloge")]
public class OpombaPredloga
{
    [PrimaryKey, AutoIncrement]
    public int ID { get; set; }
    public string Naziv { get; set; } = null!;
    public string? Kategorija { get; set; } // "Kuhinja", "Bar", "Všeč", "Prost_besedil", null = vse
    public int VrstniRed { get; set; } = 0; // Order of display
    /// <summary>
    /// New templates start active with VrstniRed 0.
    /// </summary>
    public bool Aktivno { get; set; } = true;
}

/// <summary>
/// Zaključek blagajne (Z-poročilo) - lokalno, čaka na sinhronizacijo
/// </summary>
[Table("ZakljuckiBlagajneLokalno")]
public class ZakljucekBlagajneLokalno
{
    /// <summary>
    /// Child rows for VAT, payment methods and waiters refer to this LocalID through
    /// ZakljucekLocalID.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    public int LocalID { get; set; }

    public int? ZakljucekID { get; set; } // Server ID po sinhronizaciji

    public int RacunID { get; set; }
    public int PoslovalnicaID { get; set; }
    public int BlagajnaID { get; set; }
    public int UporabnikID { get; set; }

    public int ZaporednaStevilka { get; set; }
    public DateTime DatumZakljucka { get; set; }

    /// <summary>
    /// The first and last receipt of the range are held as text and as nullable IDs.
    /// </summary>
    public string? RacunOd { get; set; }
    public string? RacunDo { get; set; }
    public int? RacunOdID { get; set; }
    public int? RacunDoID { get; set; }

    /// <summary>
    /// Totals are stored values; nothing here derives them from the child rows.
    /// </summary>
    public decimal SkupniPrometBruto { get; set; }
    public decimal SkupniPrometNeto { get; set; }
    public decimal SkupniDDV { get; set; }
    public decimal SkupniPopust { get; set; }
    /// <summary>
    /// Both cash states are nullable, so a closing can be saved without counting cash.
    /// </summary>
    public decimal? ZacetnoStanjeGotovine { get; set; }
    public decimal? KoncnoStanjeGotovine { get; set; }

    public int SteviloRacunov { get; set; }
    public int SteviloStornacij { get; set; }

    public string? Status { get; set; }
    public string? Opomba { get; set; }

    /// <summary>
    /// JeSinhronizirano and JeAvtomatsko are independent flags that start false; DatumKreiranja
    /// defaults to the local construction time.
    /// </summary>
    public bool JeSinhronizirano { get; set; }
    public bool JeAvtomatsko { get; set; }
    public DateTime DatumKreiranja { get; set; } = DateTime.Now;
}

/// <summary>
/// DDV specifikacija zaključka
/// </summary>
[Table("ZakljuckiDDVSpecLokalno")]
public class ZakljucekDDVSpecLokalno
{
    [PrimaryKey, AutoIncrement]
    public int LocalID { get; set; }

    /// <summary>
    /// Indexed so that the rows of one closing can be found without scanning the table.
    /// </summary>
    [Indexed]
    public int ZakljucekLocalID { get; set; }

    /// <summary>
    /// Stored per-rate columns plus totals across rates. Nothing here computes or checks them, so
    /// they must be written consistently.
    /// </summary>
    public decimal Osnova22 { get; set; }
    public decimal DDV22 { get; set; }
    public decimal Skupaj22 { get; set; }
    public decimal Osnova95 { get; set; }
    public decimal DDV95 { get; set; }
    public decimal Skupaj95 { get; set; }
    public decimal SkupajOsnova { get; set; }
    public decimal SkupajDDV { get; set; }
    public decimal SkupajBruto { get; set; }
}

/// <summary>
/// Promet po načinih plačila v zaključku
/// </summary>
[Table("ZakljuckiNaciniPlacilLokalno")]
public class ZakljucekNaciniPlacilLokalno
{
    [PrimaryKey, AutoIncrement]
    public int LocalID { get; set; }

    [Indexed]
    public int ZakljucekLocalID { get; set; }

    /// <summary>
    /// One row per payment method of a closing, with the same per-rate split as the VAT
    /// specification.
    /// </summary>
    public int NacinPlacilaID { get; set; }
    public string? NazivNacinaPlacila { get; set; }
    public decimal PrometBruto { get; set; }
    public decimal PrometNeto { get; set; }
    public decimal DDV { get; set; }
    public decimal Osnova22 { get; set; }
    public decimal DDV22 { get; set; }
    public decimal Osnova95 { get; set; }
    public decimal DDV95 { get; set; }
    public int SteviloTransakcij { get; set; }
}

/// <summary>
/// Promet po natakarjih v zaključku
/// </summary>
[Table("ZakljuckiNatakarjiLokalno")]
public class ZakljucekNatakarjiLokalno
{
    [PrimaryKey, AutoIncrement]
    public int LocalID { get; set; }

    [Indexed]
    public int ZakljucekLocalID { get; set; }

    /// <summary>
    /// One row per waiter of a closing. PovprecniRacun is a stored column and is not computed here.
    /// </summary>
    public int UporabnikID { get; set; }
    public string ImeNatakarja { get; set; } = null!;
    public decimal PrometBruto { get; set; }
    public decimal PrometNeto { get; set; }
    public decimal DDV { get; set; }
    public decimal Osnova22 { get; set; }
    public decimal DDV22 { get; set; }
    public decimal Osnova95 { get; set; }
    public decimal DDV95 { get; set; }
    public decimal PovprecniRacun { get; set; }
    public int SteviloRacunov { get; set; }
}

/// <summary>
/// Skladišče cached v lokalni bazi
/// </summary>
[Table("SkladiscaCache")]
public class SkladisceCache
{
    /// <summary>
    /// A plain reference cache keyed by the server SkladisceID.
    /// </summary>
    [PrimaryKey]
    public int SkladisceID { get; set; }
    public string? Sifra { get; set; }
    public string? Naziv { get; set; }
    public string? TipSkladisca { get; set; }
    public DateTime DatumSinhronizacije { get; set; }
}

/// <summary>
/// Enota mere cached v lokalni bazi
/// </summary>
[Table("EnoteMereCache")]
public class EnotaMereCache
{
    /// <summary>
    /// A plain reference cache keyed by the server EnotaMereID.
    /// </summary>
    [PrimaryKey]
    public int EnotaMereID { get; set; }
    public string? Oznaka { get; set; }
    public string? Naziv { get; set; }
    public DateTime DatumSinhronizacije { get; set; }
}

/// <summary>
/// Nabavna skupina artiklov cached v lokalni bazi
/// </summary>
[Table("SkupineNabavneCache")]
public class SkupinaNabavnaCache
{
    [PrimaryKey]
    public int SkupinaID { get; set; }
    public string? Sifra { get; set; }
    public string? Naziv { get; set; }
    public string? Opis { get; set; }
    /// <summary>
    /// Nullable ParentID can link one purchase group to another.
    /// </summary>
    public int? ParentID { get; set; }
    public bool Aktivno { get; set; }
    public DateTime DatumSinhronizacije { get; set; }
}

/// <summary>
/// Cenovna skupina cached v lokalni bazi
/// </summary>
[Table("CenovneSkupineCache")]
public class CenovnaSkupinaCache
{
    /// <summary>
    /// The key is the server CenovnaSkupinaID. PoslovalnicaID is nullable, so a price group need
    /// not belong to one branch.
    /// </summary>
    [PrimaryKey]
    public int CenovnaSkupinaID { get; set; }
    public int? PoslovalnicaID { get; set; }
    public string? Sifra { get; set; }
    public string? Naziv { get; set; }
    /// <summary>
    /// Popust is the group's stored discount value; JePOS is a separate flag.
    /// </summary>
    public decimal Popust { get; set; }
    public bool JePOS { get; set; }
    public DateTime DatumSinhronizacije { get; set; }
}

/// <summary>
/// Dobavitelj cached v lokalni bazi
/// </summary>
[Table("DobaviteljiCache")]
public class DobaviteljCache
{
    /// <summary>
    /// A plain reference cache keyed by the server DobaviteljID.
    /// </summary>
    [PrimaryKey]
    public int DobaviteljID { get; set; }
    public string? Sifra { get; set; }
    public string? Naziv { get; set; }
    public DateTime DatumSinhronizacije { get; set; }
}

/// <summary>
/// Uporabnik cached v lokalni bazi
/// </summary>
[Table("UporabnikiCache")]
public class UporabnikCache
{
    /// <summary>
    /// A plain reference cache keyed by the server UporabnikID.
    /// </summary>
    [PrimaryKey]
    public int UporabnikID { get; set; }
    public string? Ime { get; set; }
    public string? Priimek { get; set; }
    public string? Email { get; set; }
    public string? Vloga { get; set; }
    public DateTime DatumSinhronizacije { get; set; }
}

/// <summary>
/// Poslovalnica cached v lokalni bazi
/// </summary>
[Table("PoslovalniceCache")]
public class PoslovalnicaCache
{
    /// <summary>
    /// A plain reference cache keyed by the server PoslovalnicaID.
    /// </summary>
    [PrimaryKey]
    public int PoslovalnicaID { get; set; }
    public string? SifraPoslovalnice { get; set; }
    public string? Naziv { get; set; }
    public bool Aktivno { get; set; }
    public DateTime DatumSinhronizacije { get; set; }
}

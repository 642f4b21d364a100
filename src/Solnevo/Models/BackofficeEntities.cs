/*
 * Defines the stored data model for a point-of-sale back office. An account (Racun) owns branches,
 * cash registers, users, API keys, articles, barcodes and item groups, and it also owns receipts
 * with their payments. The classes carry no logic. Mapping attributes name each table, mark the
 * primary key, cap string lengths and fix decimal precision. Relations come from an int ID
 * property paired with a [ForeignKey] navigation property: a non-nullable ID makes the link
 * required, and a nullable one makes it optional. Defaults such as DateTime.Now are property
 * initializers, so they take effect when an instance is constructed, not in the database.
 */
using Solnevo.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Net.Http;
using Newtonsoft.Json;

namespace Solnevo.Models
{
    // API Models
    [Table("APIKljuci")]
    public class APIKljuc
    {
        /// <summary>
        /// Primary key of an API credential. RacunID ties the credential to one account and is
        /// required. PoslovalnicaID is nullable, so a key can exist with no branch link.
        /// </summary>
        [Key]
        public int KljucID { get; set; }

        public int RacunID { get; set; }

        public int? PoslovalnicaID { get; set; }

        [MaxLength(100)]
        public string Naziv { get; set; }

        /// <summary>
        /// APIKey is capped at 64 characters and APISecret at 128. The class stores both as given
        /// and neither generates nor checks them.
        /// </summary>
        [MaxLength(64)]
        public string APIKey { get; set; }

        [MaxLength(128)]
        public string APISecret { get; set; }

        /// <summary>
        /// New keys default to read allowed and write and delete denied. Because the flags are
        /// bool?, a row loaded with NULL gives null rather than false, so callers must choose how
        /// to treat that case.
        /// </summary>
        public bool? LahkoBere { get; set; } = true;
        public bool? LahkoPise { get; set; } = false;
        public bool? LahkoBrise { get; set; } = false;
        /// <summary>
        /// A new key starts with a daily limit of 1000 and a counter of 0. The class only stores
        /// these values and does no comparison or counting itself.
        /// </summary>
        public int? MaxZahtevkovNaDan { get; set; } = 1000;
        public int? TrenutnoZahtevkov { get; set; } = 0;

        /// <summary>
        /// Reset, expiry and last-use times are all nullable; null means the value has never been
        /// set.
        /// </summary>
        public DateTime? DatumResetiranja { get; set; }
        public DateTime? DatumPoteka { get; set; }
        public DateTime? ZadnjaUporaba { get; set; }

        [MaxLength(50)]
        public string IPOmejitev { get; set; }

        /// <summary>
        /// Active by default. The creation time is local machine time from DateTime.Now, not UTC,
        /// and it is taken when the object is constructed.
        /// </summary>
        public bool? Aktivno { get; set; } = true;
        public DateTime? DatumKreiranja { get; set; } = DateTime.Now;

        // Navigation properties
        [ForeignKey("RacunID")]
        public Racun Racun { get; set; }

        /// <summary>
        /// This is null when PoslovalnicaID is null, since the link is optional.
        /// </summary>
        [ForeignKey("PoslovalnicaID")]
        public Poslovalnica Poslovalnica { get; set; }
    }

    [Table("Racuni")]
    public class Racun
    {
        /// <summary>
        /// The account entity that every other class here refers to through a required RacunID.
        /// </summary>
        [Key]
        public int RacunID { get; set; }

        [MaxLength(200)]
        public string NazivPodjetja { get; set; }

        [MaxLength(20)]
        public string DavcnaStevilka { get; set; }

        [MaxLength(200)]
        public string Naslov { get; set; }

        [MaxLength(10)]
        public string Posta { get; set; }

        [MaxLength(100)]
        public string Kraj { get; set; }

        /// <summary>
        /// Drzava defaults to "Slovenija" on every new instance unless it is overwritten.
        /// </summary>
        [MaxLength(50)]
        public string Drzava { get; set; } = "Slovenija";

        [MaxLength(50)]
        public string Telefon { get; set; }

        [MaxLength(100)]
        public string Email { get; set; }

        public bool? Aktivno { get; set; } = true;

        /// <summary>
        /// Both timestamps take the construction time. DatumZadnjeSpremembe is not refreshed by
        /// anything in this class on later edits.
        /// </summary>
        public DateTime? DatumRegistracije { get; set; } = DateTime.Now;
        public DateTime? DatumZadnjeSpremembe { get; set; } = DateTime.Now;
    }

    [Table("Poslovalnice")]
    public class Poslovalnica
    {
        /// <summary>
        /// A branch that belongs to exactly one account through the non-nullable RacunID.
        /// </summary>
        [Key]
        public int PoslovalnicaID { get; set; }

        public int RacunID { get; set; }

        [MaxLength(20)]
        public string SifraPoslovalnice { get; set; }

        [MaxLength(200)]
        public string Naziv { get; set; }

        [MaxLength(200)]
        public string Naslov { get; set; }

        [MaxLength(10)]
        public string Posta { get; set; }

        [MaxLength(100)]
        public string Kraj { get; set; }

        [MaxLength(50)]
        public string Telefon { get; set; }

        [MaxLength(100)]
        public string Email { get; set; }

        [MaxLength(20)]
        public string DavcnaStevilka { get; set; }

        [MaxLength(50)]
        public string TRR { get; set; }

        public bool? Aktivno { get; set; } = true;
        /// <summary>
        /// New branches default to not being the main one. Nothing here stops several branches of
        /// one account from having JeGlavna set to true.
        /// </summary>
        public bool? JeGlavna { get; set; } = false;
        /// <summary>
        /// Opening and closing dates are both optional. No ordering between them is checked.
        /// </summary>
        public DateTime? DatumOdprtja { get; set; }
        public DateTime? DatumZaprtja { get; set; }
        public DateTime? DatumKreiranja { get; set; } = DateTime.Now;

        // Navigation properties
        [ForeignKey("RacunID")]
        public Racun Racun { get; set; }
    }

    [Table("Blagajne")]
    public class Blagajna
    {
        /// <summary>
        /// A cash register. Both RacunID and PoslovalnicaID are required, but nothing here checks
        /// that the branch belongs to the same account.
        /// </summary>
        [Key]
        public int BlagajnaID { get; set; }

        public int RacunID { get; set; }

        public int PoslovalnicaID { get; set; }

        [MaxLength(20)]
        public string SifraBlagajne { get; set; }

        [MaxLength(100)]
        public string Naziv { get; set; }

        [MaxLength(50)]
        public string RegistrskaStevilka { get; set; }

        public DateTime? DatumRegistracije { get; set; }
        /// <summary>
        /// Certificate validity is a single nullable date kept next to the registration date.
        /// </summary>
        public DateTime? VeljavnostCertifikata { get; set; }

        public bool? Aktivno { get; set; } = true;
        public DateTime? DatumKreiranja { get; set; } = DateTime.Now;

        // Navigation properties
        [ForeignKey("RacunID")]
        public Racun Racun { get; set; }

        [ForeignKey("PoslovalnicaID")]
        public Poslovalnica Poslovalnica { get; set; }
    }

    [Table("Uporabniki")]
    public class Uporabnik
    {
        /// <summary>
        /// A login user scoped to an account, with an optional branch.
        /// </summary>
        [Key]
        public int UporabnikID { get; set; }

        public int RacunID { get; set; }

        public int? PoslovalnicaID { get; set; }

        [MaxLength(50)]
        public string UporabniskoIme { get; set; }

        /// <summary>
        /// Holds up to 255 characters. This class does no hashing or verification of the value.
        /// </summary>
        [MaxLength(255)]
        public string GesloHash { get; set; }

        [MaxLength(50)]
        public string Ime { get; set; }

        [MaxLength(50)]
        public string Priimek { get; set; }

        [MaxLength(100)]
        public string Email { get; set; }

        [MaxLength(50)]
        public string Telefon { get; set; }

        /// <summary>
        /// The role is a free string of up to 50 characters, with no fixed set of values.
        /// </summary>
        [MaxLength(50)]
        public string Vloga { get; set; }

        public bool? Aktivno { get; set; } = true;
        public DateTime? DatumKreiranja { get; set; } = DateTime.Now;
        public DateTime? ZadnjaPrijava { get; set; }

        // Navigation properties
        [ForeignKey("RacunID")]
        public Racun Racun { get; set; }

        [ForeignKey("PoslovalnicaID")]
        public Poslovalnica Poslovalnica { get; set; }
    }

    [Table("Artikli")]
    public class Artikel
    {
        /// <summary>
        /// An article (stock item) owned by an account. Unlike most entities here it has no
        /// property initializers, so Aktivno and DatumKreiranja stay null on a new instance until
        /// they are assigned.
        /// </summary>
        [Key]
        public int ArtikelID { get; set; }

        public int RacunID { get; set; }

        [MaxLength(50)]
        public string Sifra { get; set; }

        [MaxLength(50)]
        public string EAN { get; set; }

        [MaxLength(200)]
        public string Naziv { get; set; }

        public string Opis { get; set; }
        
        /// <summary>
        /// Both group links are optional, and a purchase group and a sales group can be set
        /// independently.
        /// </summary>
        public int? SkupinaNabavnaID { get; set; }
        public int? SkupinaProdajnaID { get; set; }
        
        /// <summary>
        /// Non-nullable, so every article must reference a unit of measure.
        /// </summary>
        public int EnotaMereID { get; set; }

        /// <summary>
        /// decimal(18,4) allows 18 digits with 4 after the point, which leaves up to 14 before it.
        /// </summary>
        [Column(TypeName = "decimal(18,4)")]
        public decimal? NabavnaCena { get; set; }

        [Column(TypeName = "decimal(18,4)")]
        public decimal? ProdajnaCena { get; set; }
        
        /// <summary>
        /// decimal(5,2) allows values up to 999.99, so a rate such as 22.00 fits.
        /// </summary>
        [Column(TypeName = "decimal(5,2)")]
        public decimal? StopnjaDDV { get; set; }
        
        /// <summary>
        /// Minimum, maximum and optimal stock are stored separately. Nothing here checks that Min ≤
        /// Optimalna ≤ Max.
        /// </summary>
        [Column(TypeName = "decimal(18,4)")]
        public decimal? MinZaloga { get; set; }
        
        [Column(TypeName = "decimal(18,4)")]
        public decimal? MaxZaloga { get; set; }
        
        [Column(TypeName = "decimal(18,4)")]
        public decimal? OptimalnaZaloga { get; set; }
        
        public bool? Aktivno { get; set; }

        [Column(TypeName = "decimal(18,4)")]
        public decimal? Teza { get; set; }
        
        /// <summary>
        /// The image is kept as raw bytes in the row itself, with no size cap set here.
        /// </summary>
        public byte[] Slika { get; set; }
        
        [MaxLength(500)]
        public string Opomba { get; set; }
    
        public DateTime? DatumKreiranja { get; set; }
        public DateTime? DatumZadnjeSpremembe { get; set; }
        
        /// <summary>
        /// A plain string of up to 20 characters. The values in the inline comment are not enforced
        /// by the type.
        /// </summary>
        [MaxLength(20)]
        public string TipArtikla { get; set; } // Storitve, Nabava, Proizvodnja
        
        [ForeignKey("RacunID")]
        public Racun Racun { get; set; }

        [ForeignKey("SkupinaNabavnaID")]
        public SkupinaArtiklovNabavna SkupinaNabavna { get; set; }

        [ForeignKey("SkupinaProdajnaID")]
        public SkupinaArtiklovProdajna SkupinaProdajna { get; set; }

        [ForeignKey("EnotaMereID")]
        public EnotaMere EnotaMere { get; set; }
    }

    [Table("ArtikliCrtneKode")]
    public class ArtikelCrtnaKoda
    {
        /// <summary>
        /// An extra barcode row for an article, so one article can have several codes. Its optional
        /// EnotaMereID is independent of the article's own unit.
        /// </summary>
        [Key]
        public int CrtnaKodaID { get; set; }

        public int ArtikelID { get; set; }

        [MaxLength(50)]
        public string EAN { get; set; }

        public int? EnotaMereID { get; set; }

        [Column(TypeName = "decimal(18,4)")]
        public decimal? Kolicina { get; set; } // Koliko artikel/osnovna enota je ta črtna koda

        /// <summary>
        /// Nothing here limits an article to a single primary barcode.
        /// </summary>
        public bool? JePrimarna { get; set; } // Glavna črtna koda za ta artikel

        // Navigation properties  
        [ForeignKey("ArtikelID")]
        public Artikel Artikel { get; set; }
    }

    //MERILNA ENOTA

    [Table("EnoteMere")]
    public class EnotaMere
    {
        /// <summary>
        /// A shared lookup of units. It has no RacunID, so units are not scoped to an account.
        /// </summary>
        [Key]
        public int EnotaMereID { get; set; }

        [MaxLength(10)]
        public string Oznaka { get; set; }

        [MaxLength(50)]
        public string Naziv { get; set; }

        /// <summary>
        /// An explicit parameterless constructor that does nothing beyond the implicit one.
        /// </summary>
        public EnotaMere() { }
    }

    // SKUPINE ARTIKLOV NABAVNE - osnovne skupine za nabavo
    [Table("SkupineArtiklovNabavne")]
    public class SkupinaArtiklovNabavna
    {
        /// <summary>
        /// A purchase item group scoped to an account, with optional per-branch scoping.
        /// </summary>
        [Key]
        public int SkupinaNabavnaID { get; set; }

        public int RacunID { get; set; }

        [MaxLength(20)]
        public string Sifra { get; set; } // npr. "BIO", "AGR", "KON"

        [MaxLength(100)]
        public string Naziv { get; set; } // npr. "Biološki proizvodi"

        [MaxLength(500)]
        public string Opis { get; set; }

        // Lahko je tudi po poslovalnici
        public int? PoslovalnicaID { get; set; } // null = vse poslovalnice

        public bool? Aktivno { get; set; } = true;
        public DateTime? DatumKreiranja { get; set; } = DateTime.Now;

        // Navigation properties
        [ForeignKey("RacunID")]
        public Racun Racun { get; set; }
    }

    // SKUPINE ARTIKLOV PRODAJNE - izpeljane skupine za prodajo  
    [Table("SkupineArtiklovProdajne")]
    public class SkupinaArtiklovProdajna
    {
        /// <summary>
        /// A sales item group. It has the same account and branch scoping as the purchase groups,
        /// plus a parent link.
        /// </summary>
        [Key]
        public int SkupinaProdajnaID { get; set; }

        public int RacunID { get; set; }

        [MaxLength(20)]
        public string Sifra { get; set; } // npr. "SVE", "BRE", "ALC"

        [MaxLength(100)] 
        public string Naziv { get; set; } // npr. "Sveže meso", "Briketi", "Alkoholne pijače"

        [MaxLength(500)]
        public string Opis { get; set; }

        // Lahko je tudi po poslovalnici
        public int? PoslovalnicaID { get; set; }

        public int? ParentID { get; set; } // Za hierarhijo - izpeljana pod določeno skupino

        public bool? Aktivno { get; set; } = true;
        public DateTime? DatumKreiranja { get; set; } = DateTime.Now;

        // Navigation properties
        [ForeignKey("RacunID")]
        public Racun Racun { get; set; }

        /// <summary>
        /// ParentID is a self-reference, so groups form a tree in which a null ParentID marks a
        /// root. Nothing here prevents a cycle, such as a group naming itself as its own parent.
        /// </summary>
        [ForeignKey("ParentID")]
        public SkupinaArtiklovProdajna Parent { get; set; }
    }

    [Table("POSRacuni")]
    public class POSRacun
    {
        /// <summary>
        /// A POS receipt. Account, branch and register are all required, and the remaining links
        /// are optional.
        /// </summary>
        [Key]
        public int POSRacunID { get; set; }

        public int RacunID { get; set; }

        public int PoslovalnicaID { get; set; }

        public int BlagajnaID { get; set; }

        /// <summary>
        /// The receipt number string is stored next to ZaporednaSt and Leto. The class does not
        /// build one from the others.
        /// </summary>
        [MaxLength(50)]
        public string StevilkaRacuna { get; set; }

        public int ZaporednaSt { get; set; }

        public int Leto { get; set; }

        public DateTime? DatumIzdaje { get; set; }

        /// <summary>
        /// Total, discount, paid amount and change are independent nullable values. The class
        /// computes none of them from the others or from the line items.
        /// </summary>
        [Column(TypeName = "decimal(18,4)")]
        public decimal? ZnesekSkupaj { get; set; }

        [Column(TypeName = "decimal(18,4)")]
        public decimal? Popust { get; set; }

        [Column(TypeName = "decimal(18,4)")]
        public decimal? PlaciloZnesek { get; set; }

        [Column(TypeName = "decimal(18,4)")]
        public decimal? Vracilo { get; set; }

        // FURS fields
        [MaxLength(50)]
        public string ZOI { get; set; }

        /// <summary>
        /// The fiscal identifiers are plain strings of up to 50 characters. They are null until
        /// assigned.
        /// </summary>
        [MaxLength(50)]
        public string EOR { get; set; }

        [MaxLength(20)]
        public string Status { get; set; }

        public bool? JeZakljuceno { get; set; }
        public int? UporabnikID { get; set; }
        /// <summary>
        /// DelavecID, BlagajniskiDnevnikID, StrankaID's neighbour MizaID and the others are plain
        /// IDs. Only UporabnikID and StrankaID have navigation properties in this class.
        /// </summary>
        public int? DelavecID { get; set; }
        public int? BlagajniskiDnevnikID { get; set; }

        [MaxLength(500)]
        public string Opomba { get; set; }

        public DateTime? DatumKreiranja { get; set; }
        public int? StrankaID { get; set; }
        public int? MizaID { get; set; }
        
        // Navigation properties
        [ForeignKey("RacunID")]
        public Racun Racun { get; set; }
         /// <summary>
         /// No defaults are set, so Poslan and DatumSpremembe start null rather than false or the
         /// current time.
         /// </summary>
         public bool? Poslan { get; set; } // false = ni poslan, true = poslan
        public DateTime? DatumSpremembe { get; set; } // za merge strategijo

        [ForeignKey("PoslovalnicaID")]
        public Poslovalnica Poslovalnica { get; set; }

        [ForeignKey("BlagajnaID")]
        public Blagajna Blagajna { get; set; }

        [ForeignKey("UporabnikID")]
        public Uporabnik Uporabnik { get; set; }

        [ForeignKey("StrankaID")]
        public Stranka Stranka { get; set; }

        /// <summary>
        /// Neither collection is initialized, so both are null on a newly constructed receipt until
        /// they are assigned or loaded.
        /// </summary>
        public ICollection<POSRacunPostavka> Postavke { get; set; }
        public ICollection<POSRacunPlacilo> Placila { get; set; }
    }
    [Table("POSRacuniPlacila")]
    public class POSRacunPlacilo
    {
        /// <summary>
        /// A single payment against a POS receipt. One receipt can have several, which are reached
        /// through POSRacun.Placila.
        /// </summary>
        [Key]
        public int PlaciloID { get; set; }

        public int POSRacunID { get; set; }

        public int NacinPlacilaID { get; set; }

        /// <summary>
        /// Znesek is a non-nullable decimal, so an unset payment amount is 0, not null.
        /// </summary>
        [Column(TypeName = "decimal(18,4)")]
        public decimal Znesek { get; set; }

        [MaxLength(100)]
        public string ReferencnaStevilka { get; set; }

        // Navigation properties
        [ForeignKey("POSRacunID")]
        public POSRacun POSRacun { get; set; }

        [ForeignKey("NacinPlacilaID")]
        public NacinPlacila NacinPlacila { get; set; }
    }

    // BlagajniskiDokument - ISO/RSJ standard glava
    [Table("BlagajniskiDokumenti")]
    public class BlagajniskiDokument
    {
        /// <summary>
        /// A cash register document header. It carries the same account, branch and register links
        /// as POSRacun plus currency, reference and storno data.
        /// </summary>
        [Key]
        public int BlagajniskiDokumentID { get; set; }

        public int RacunID { get; set; }

        public int PoslovalnicaID { get; set; }

        public int BlagajnaID { get; set; }

        // ISO/RSJ standard identifikacija
        [MaxLength(50)]
        public string StevilkaRacuna { get; set; }

        /// <summary>
        /// DatumIzdaje is a non-nullable DateTime, so if it is never set it holds DateTime.MinValue
        /// rather than null.
        /// </summary>
        public DateTime DatumIzdaje { get; set; }

        public int? UporabnikID { get; set; }
        public int? DelavecID { get; set; }

        // Finančni podatki
        [Column(TypeName = "decimal(18,4)")]
        public decimal? ZnesekSkupaj { get; set; }

        [Column(TypeName = "decimal(18,4)")]
        public decimal? Popust { get; set; }

        [Column(TypeName = "decimal(18,4)")]
        public decimal? PlaciloZnesek { get; set; }

        [Column(TypeName = "decimal(18,4)")]
        public decimal? Vracilo { get; set; }

        /// <summary>
        /// The payment method here is a free string of up to 50 characters. The payment rows, by
        /// contrast, link to NacinPlacila by ID.
        /// </summary>
        [MaxLength(50)]
        public string NacinPlacila { get; set; }

        // Slovenski FURS fiscal fields
        [MaxLength(50)]
        public string ZOI { get; set; }

        [MaxLength(50)]
        public string EOR { get; set; }

        [MaxLength(20)]
        public string Status { get; set; }

        public DateTime? DatumKreiranja { get; set; } = DateTime.Now;

        // ISO/RSJ standardi
        [MaxLength(50)]
        public string TipDokumenta { get; set; } // Račun, Predračun, Storno, Nakup

        /// <summary>
        /// The currency defaults to "EUR" and the rate to 1.0. The rate column keeps 6 decimal
        /// places.
        /// </summary>
        [MaxLength(3)]
        public string Valuta { get; set; } = "EUR";

        [Column(TypeName = "decimal(18,6)")]
        public decimal? Tecaj { get; set; } = 1.0m;

        public DateTime? DatumZapadlosti { get; set; }
        public DateTime? DatumValute { get; set; }

        // Reference na druge dokumente
        public int? ReferencniDokumentID { get; set; }

        /// <summary>
        /// A referenced document is identified only by an ID plus a type string, with no navigation
        /// property. The mapping therefore does not fix which table the ID points to.
        /// </summary>
        [MaxLength(50)]
        public string ReferencniDokumentTip { get; set; }

        /// <summary>
        /// PredracunID and StornoDokumentID are also plain IDs without navigation properties.
        /// </summary>
        public int? PredracunID { get; set; }

        // Storno fields
        public int? StornoDokumentID { get; set; }
        /// <summary>
        /// The storno date, the user who reversed the document and the reason are all optional and
        /// unchecked against each other.
        /// </summary>
        public DateTime? DatumStorniranja { get; set; }
        public int? StorniranoOdUporabnikID { get; set; }

        [MaxLength(500)]
        public string RazlogStorna { get; set; }

        /// <summary>
        /// The closed flag, customer link and final-buyer flag are nullable with no defaults.
        /// </summary>
        public bool? JeZakljuceno { get; set; }
        public int? StrankaID { get; set; }
        public bool? KoncniKupec { get; set; }

        [MaxLength(500)]
        public string Opomba { get; set; }

        // Navigation properties
        [ForeignKey("RacunID")]
        public Racun Racun { get; set; }

        [ForeignKey("PoslovalnicaID")]
        public Poslovalnica Poslovalnica { get; set; }

        [ForeignKey("BlagajnaID")]
        public Blagajna Blagajna { get; set; }

        [ForeignKey("UporabnikID")]
        public Uporabnik Uporabnik { get; set; }

        /// <summary>
        /// Unlike POSRacun, this class maps DelavecID to a navigation property.
        /// </summary>
        [ForeignKey("DelavecID")]
        public Delavec Delavec { get; set; }

        [ForeignKey("StrankaID")]
        public Stranka Stranka { get; set; }
    }

    // BlagajniskiDokumentPlacilo - plačila za BlagajniskiDokument
    [Table("BlagajniskiDokumentiPlacila")]
    public class BlagajniskiDokumentPlacilo
    {
        /// <summary>
        /// A payment row for a cash register document. Its required links are the document and the
        /// payment method.
        /// </summary>
        [Key]
        public int PlaciloID { get; set; }

        public int BlagajniskiDokumentID { get; set; }

        public int NacinPlacilaID { get; set; }

        [Column(TypeName = "decimal(18,4)")]
        public decimal Znesek { get; set; }

        [MaxLength(100)]
        public string ReferencnaStevilka { get; set; }

        // ISO/RSJ plačilni podatki
        [MaxLength(3)]
        public string Valuta { get; set; } = "EUR";

        [Column(TypeName = "decimal(18,6)")]
        public decimal? Tecaj { get; set; } = 1.0m;

        /// <summary>
        /// The payment time defaults to the construction time in local time.
        /// </summary>
        public DateTime? DatumPlacila { get; set; } = DateTime.Now;

        [MaxLength(500)]
        public string Opomba { get; set; }

        // Navigation properties
        [ForeignKey("BlagajniskiDokumentID")]
        public BlagajniskiDokument BlagajniskiDokument { get; set; }

        [ForeignKey("NacinPlacilaID")]
        public NacinPlacila NacinPlacila { get; set; }
    }
}

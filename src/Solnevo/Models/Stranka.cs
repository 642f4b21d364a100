/*
 * Maps a row of the Stranke table, tied to a Racun through the required RacunID key and optionally
 * to a CenovnaSkupina through the nullable CenovnaSkupinaID. It holds identity, address and
 * contact strings capped by MaxLength, along with purchase totals, flags and a note.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Solnevo.Models;

[Table("Stranke")]
public class Stranka
{
    [Key]
    public int StrankaID { get; set; }
    public int RacunID { get; set; }
    [MaxLength(20)]
    public string? SifraStranke { get; set; }
    [MaxLength(20)]
    public string? TipStranke { get; set; }
    [MaxLength(50)]
    public string? Ime { get; set; }
    [MaxLength(50)]
    public string? Priimek { get; set; }
    [MaxLength(200)]
    public string? NazivPodjetja { get; set; }
    [MaxLength(20)]
    public string? DavcnaStevilka { get; set; }
    [MaxLength(20)]
    public string? IdentifikacijaZaDDV { get; set; }
    [MaxLength(200)]
    public string? Naslov { get; set; }
    [MaxLength(10)]
    public string? Posta { get; set; }
    [MaxLength(100)]
    public string? Kraj { get; set; }
    [MaxLength(50)]
    public string? Drzava { get; set; }
    [MaxLength(50)]
    public string? Telefon { get; set; }
    [MaxLength(50)]
    public string? MobilniTelefon { get; set; }
    [MaxLength(100)]
    public string? Email { get; set; }
    /// <summary>
    /// No property in this class has an initializer, so a new object starts with every nullable
    /// field null and RacunID at 0.
    /// </summary>
    public bool? Aktivno { get; set; }
    public bool? JeZavezanecZaDDV { get; set; }
    /// <summary>
    /// decimal(5,2) limits PrivzetiPopust to three digits before the point and two after, so 999.99
    /// is the largest value.
    /// </summary>
    [Column(TypeName = "decimal(5,2)")]
    public decimal? PrivzetiPopust { get; set; }
    public int? CenovnaSkupinaID { get; set; }
    public int? PlacilniRok { get; set; }
    public DateTime? DatumZadnjegaNakupa { get; set; }
    /// <summary>
    /// SkupnaVrednostNakupov, SteviloNakupov and DatumZadnjegaNakupa are plain stored values, and
    /// nothing in this class updates them.
    /// </summary>
    [Column(TypeName = "decimal(18,4)")]
    public decimal? SkupnaVrednostNakupov { get; set; }
    public int? SteviloNakupov { get; set; }
    [MaxLength(1000)]
    public string? Opomba { get; set; }
    public DateTime? DatumKreiranja { get; set; }
    public int? PoslovalnicaID { get; set; }

    [ForeignKey("RacunID")]
    public Racun? Racun { get; set; }
    /// <summary>
    /// When CenovnaSkupinaID is null, this navigation stays null.
    /// </summary>
    [ForeignKey("CenovnaSkupinaID")]
    public CenovnaSkupina? CenovnaSkupina { get; set; }
}

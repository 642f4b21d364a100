/*
 * Maps one row of the BlagajniskeTransakcije table. Three required integer keys link it to a
 * BlagajniskiDnevnik, a NacinPlacila and a Uporabnik, and each ForeignKey attribute names the ID
 * property that backs its navigation.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Solnevo.Models;

[Table("BlagajniskeTransakcije")]
public class BlagajniskaTransakcija
{
    [Key]
    public int TransakcijaID { get; set; }
    public int BlagajniskiDnevnikID { get; set; }
    [MaxLength(20)]
    public string? TipTransakcije { get; set; }
    public int NacinPlacilaID { get; set; }
    /// <summary>
    /// decimal(18,4) allows up to 14 digits before the point and 4 after it.
    /// </summary>
    [Column(TypeName = "decimal(18,4)")]
    public decimal Znesek { get; set; }
    /// <summary>
    /// The initializer stamps local time when the object is constructed, and any value assigned
    /// afterwards replaces it.
    /// </summary>
    public DateTime? DatumTransakcije { get; set; } = DateTime.Now;
    [MaxLength(500)]
    public string? Opomba { get; set; }
    public int UporabnikID { get; set; }

    [ForeignKey("BlagajniskiDnevnikID")]
    public BlagajniskiDnevnik? BlagajniskiDnevnik { get; set; }
    [ForeignKey("NacinPlacilaID")]
    public NacinPlacila? NacinPlacila { get; set; }
    [ForeignKey("UporabnikID")]
    public Uporabnik? Uporabnik { get; set; }
}

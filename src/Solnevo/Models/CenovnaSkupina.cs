/*
 * Maps a row of the CenovneSkupine table, tied to a Racun through the required RacunID key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Solnevo.Models;

[Table("CenovneSkupine")]
public class CenovnaSkupina
{
    [Key]
    public int CenovnaSkupinaID { get; set; }
    public int RacunID { get; set; }
    [MaxLength(10)]
    public string? Sifra { get; set; }
    [MaxLength(100)]
    public string? Naziv { get; set; }
    /// <summary>
    /// decimal(5,2) limits Popust to three digits before the point and two after, so 999.99 is the
    /// largest value.
    /// </summary>
    [Column(TypeName = "decimal(5,2)")]
    public decimal? Popust { get; set; }
    /// <summary>
    /// Aktivno and DatumKreiranja have no initializers, so a new object holds null in both.
    /// </summary>
    public bool? Aktivno { get; set; }
    public DateTime? DatumKreiranja { get; set; }

    [ForeignKey("RacunID")]
    public Racun? Racun { get; set; }
}

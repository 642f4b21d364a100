/*
 * Maps a row of the HappyHour table, tied to a Racun through the required RacunID key. It combines
 * a time range from UraOd to UraDo, an optional DanVTednu and optional date bounds with a
 * TipPopusta and VrednostPopusta pair.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Solnevo.Models;

[Table("HappyHour")]
public class HappyHour
{
    [Key]
    public int HappyHourID { get; set; }
    public int RacunID { get; set; }
    [MaxLength(100)]
    public string? Naziv { get; set; }
    [MaxLength(500)]
    public string? Opis { get; set; }
    public int? DanVTednu { get; set; }
    /// <summary>
    /// UraOd and UraDo are non-nullable TimeSpan values, so a new object starts with both at
    /// TimeSpan.Zero until they are assigned.
    /// </summary>
    public TimeSpan UraOd { get; set; }
    public TimeSpan UraDo { get; set; }
    public DateTime? DatumOd { get; set; }
    public DateTime? DatumDo { get; set; }
    [MaxLength(20)]
    public string? TipPopusta { get; set; } = "Procent";
    [Column(TypeName = "decimal(18,4)")]
    public decimal VrednostPopusta { get; set; }
    /// <summary>
    /// The three flags start true and Prioriteta starts at 0 for new objects, but all of them are
    /// nullable.
    /// </summary>
    public bool? ZaVseArtikle { get; set; } = true;
    public bool? ZaVseBlagajne { get; set; } = true;
    public bool? Aktivno { get; set; } = true;
    public int? Prioriteta { get; set; } = 0;
    public DateTime? DatumKreiranja { get; set; } = DateTime.Now;
    public int? PoslovalnicaID { get; set; }

    [ForeignKey("RacunID")]
    public Racun? Racun { get; set; }
}

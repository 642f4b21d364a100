/*
 * Maps a row of the Skladisca table, tied to a Racun through the required RacunID key.
 * PoslovalnicaID is an optional plain column without a navigation.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Solnevo.Models;

[Table("Skladisca")]
public class Skladisce
{
    [Key]
    public int SkladisceID { get; set; }
    public int RacunID { get; set; }
    public int? PoslovalnicaID { get; set; }
    [MaxLength(20)]
    public string? Sifra { get; set; }
    [MaxLength(100)]
    public string? Naziv { get; set; }
    /// <summary>
    /// New objects start with TipSkladisca Glavno and Aktivno true. TipSkladisca is a free string
    /// of up to 50 characters.
    /// </summary>
    [MaxLength(50)]
    public string? TipSkladisca { get; set; } = "Glavno";
    public bool? Aktivno { get; set; } = true;
    public DateTime? DatumKreiranja { get; set; } = DateTime.Now;

    [ForeignKey("RacunID")]
    public Racun? Racun { get; set; }
}

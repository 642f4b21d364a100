/*
 * Maps a row of the Prostori table, tied to a Poslovalnica through the required PoslovalnicaID
 * key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Solnevo.Models;

[Table("Prostori")]
public class Prostor
{
    [Key]
    public int ProstorID { get; set; }
    public int PoslovalnicaID { get; set; }
    [MaxLength(100)]
    public string? Naziv { get; set; }
    /// <summary>
    /// New objects start with TipProstora Notranji, JeAktiven true and VrstniRed 0. TipProstora is
    /// a free string of up to 50 characters.
    /// </summary>
    [MaxLength(50)]
    public string? TipProstora { get; set; } = "Notranji";
    public bool? JeAktiven { get; set; } = true;
    public int? VrstniRed { get; set; } = 0;
    public DateTime? DatumKreiranja { get; set; } = DateTime.Now;

    [ForeignKey("PoslovalnicaID")]
    public Poslovalnica? Poslovalnica { get; set; }
}

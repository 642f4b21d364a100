/*
 * Maps a row of the Mize table, tied by required keys to a Prostor and to a Poslovalnica, each
 * with its own navigation property.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Solnevo.Models;

[Table("Mize")]
public class Miza
{
    [Key]
    public int MizaID { get; set; }
    public int ProstorID { get; set; }
    public int PoslovalnicaID { get; set; }
    [MaxLength(20)]
    public string? Oznaka { get; set; }
    /// <summary>
    /// New objects start with Kapaciteta 4, Status Prosto and JeAktivna true. Status is a free
    /// string of up to 30 characters.
    /// </summary>
    public int? Kapaciteta { get; set; } = 4;
    [MaxLength(30)]
    public string? Status { get; set; } = "Prosto";
    /// <summary>
    /// PozicijaX and PozicijaY are nullable, so a row may carry no position.
    /// </summary>
    public int? PozicijaX { get; set; }
    public int? PozicijaY { get; set; }
    public bool? JeAktivna { get; set; } = true;
    public DateTime? DatumKreiranja { get; set; } = DateTime.Now;

    [ForeignKey("ProstorID")]
    public Prostor? Prostor { get; set; }
    [ForeignKey("PoslovalnicaID")]
    public Poslovalnica? Poslovalnica { get; set; }
}

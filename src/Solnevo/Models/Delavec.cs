/*
 * Maps a row of the Delavci table, linked to a Racun through the required RacunID key.
 * PoslovalnicaID is an optional plain column with no navigation. The string properties carry
 * MaxLength limits, for example 13 characters for EMSO.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Solnevo.Models;

[Table("Delavci")]
public class Delavec
{
    [Key]
    public int DelavecID { get; set; }
    public int RacunID { get; set; }
    public int? PoslovalnicaID { get; set; }
    [MaxLength(20)]
    public string? SifraDelavca { get; set; }
    [MaxLength(50)]
    public string? Ime { get; set; }
    [MaxLength(50)]
    public string? Priimek { get; set; }
    [MaxLength(20)]
    public string? DavcnaStevilka { get; set; }
    [MaxLength(13)]
    public string? EMSO { get; set; }
    [MaxLength(200)]
    public string? Naslov { get; set; }
    [MaxLength(10)]
    public string? Posta { get; set; }
    [MaxLength(100)]
    public string? Kraj { get; set; }
    [MaxLength(50)]
    public string? Telefon { get; set; }
    [MaxLength(100)]
    public string? Email { get; set; }
    public DateTime? DatumRojstva { get; set; }
    public DateTime? DatumZaposlitve { get; set; }
    public DateTime? DatumPrekinitve { get; set; }
    [MaxLength(500)]
    public string? Opomba { get; set; }
    /// <summary>
    /// New objects start with Aktivno true, Vloga set to Natakar and DatumKreiranja stamped with
    /// the local construction time. All three stay nullable, so stored rows may hold null.
    /// </summary>
    public bool? Aktivno { get; set; } = true;
    [MaxLength(50)]
    public string? Vloga { get; set; } = "Natakar";
    /// <summary>
    /// PIN is a string of up to 10 characters, so leading zeros are kept.
    /// </summary>
    [MaxLength(10)]
    public string? PIN { get; set; }
    public DateTime? DatumKreiranja { get; set; } = DateTime.Now;

    [ForeignKey("RacunID")]
    public Racun? Racun { get; set; }
}

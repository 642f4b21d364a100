/*
 * Maps a row of the Dobavitelji table, linked to a Racun through the required RacunID key. Its
 * address, contact and TRR strings are capped by MaxLength.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Solnevo.Models;

[Table("Dobavitelji")]
public class Dobavitelj
{
    [Key]
    public int DobaviteljID { get; set; }
    public int RacunID { get; set; }
    [MaxLength(20)]
    public string? Sifra { get; set; }
    [MaxLength(200)]
    public string? Naziv { get; set; }
    [MaxLength(20)]
    public string? DavcnaStevilka { get; set; }
    [MaxLength(200)]
    public string? Naslov { get; set; }
    [MaxLength(10)]
    public string? Posta { get; set; }
    [MaxLength(100)]
    public string? Kraj { get; set; }
    /// <summary>
    /// Drzava starts as Slovenija only for objects created in code, and assigning any value, null
    /// included, replaces it.
    /// </summary>
    [MaxLength(50)]
    public string? Drzava { get; set; } = "Slovenija";
    [MaxLength(100)]
    public string? KontaktnaOseba { get; set; }
    [MaxLength(50)]
    public string? Telefon { get; set; }
    [MaxLength(100)]
    public string? Email { get; set; }
    [MaxLength(50)]
    public string? TRR { get; set; }
    /// <summary>
    /// New objects start with Aktivno true and DatumKreiranja at the local construction time.
    /// </summary>
    public bool? Aktivno { get; set; } = true;
    public DateTime? DatumKreiranja { get; set; } = DateTime.Now;
    /// <summary>
    /// PoslovalnicaID is a nullable plain column with no navigation or ForeignKey attribute.
    /// </summary>
    public int? PoslovalnicaID { get; set; }

    [ForeignKey("RacunID")]
    public Racun? Racun { get; set; }
}

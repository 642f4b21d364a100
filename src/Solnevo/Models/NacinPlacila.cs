/*
 * Maps a row of the NaciniPlacil table. It has no foreign keys or navigation properties.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Solnevo.Models;

[Table("NaciniPlacil")]
public class NacinPlacila
{
    [Key]
    public int NacinPlacilaID { get; set; }
    [MaxLength(10)]
    public string? Sifra { get; set; }
    [MaxLength(100)]
    public string? Naziv { get; set; }
    [MaxLength(200)]
    public string? Opis { get; set; }
    /// <summary>
    /// JeGotovina, JeKartica and ZahtevaReferenco start false and are independent nullable bools,
    /// so the model allows any combination of them.
    /// </summary>
    public bool? JeGotovina { get; set; } = false;
    public bool? JeKartica { get; set; } = false;
    public bool? ZahtevaReferenco { get; set; } = false;
    public bool? Aktivno { get; set; } = true;
    /// <summary>
    /// VrstniRed starts at 0 for new objects.
    /// </summary>
    public int? VrstniRed { get; set; } = 0;
    public DateTime? DatumKreiranja { get; set; } = DateTime.Now;
}

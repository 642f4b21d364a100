/*
 * Maps a row of the Ceniki table. It holds a Cena for one Artikel under one Racun, optionally
 * narrowed to a CenovnaSkupina or a Stranka, and is bounded by VeljavnostOd and an optional
 * VeljavnostDo.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Solnevo.Models;

[Table("Ceniki")]
public class Cenik
{
    [Key]
    public int CenikID { get; set; }
    public int RacunID { get; set; }
    public int ArtikelID { get; set; }
    /// <summary>
    /// The nullable keys make the CenovnaSkupina and Stranka links optional, and a null key leaves
    /// that navigation null.
    /// </summary>
    public int? CenovnaSkupinaID { get; set; }
    public int? StrankaID { get; set; }
    [Column(TypeName = "decimal(18,4)")]
    public decimal Cena { get; set; }
    public DateTime VeljavnostOd { get; set; }
    public DateTime? VeljavnostDo { get; set; }
    /// <summary>
    /// Prioriteta and Aktivno start at 0 and true for new objects, but they stay nullable, so
    /// stored rows may hold null.
    /// </summary>
    public int? Prioriteta { get; set; } = 0;
    public bool? Aktivno { get; set; } = true;
    public DateTime? DatumKreiranja { get; set; } = DateTime.Now;
    /// <summary>
    /// PoslovalnicaID has no navigation or ForeignKey attribute, so it is a plain column.
    /// </summary>
    public int? PoslovalnicaID { get; set; }

    [ForeignKey("RacunID")]
    public Racun? Racun { get; set; }
    [ForeignKey("ArtikelID")]
    public Artikel? Artikel { get; set; }
    [ForeignKey("CenovnaSkupinaID")]
    public CenovnaSkupina? CenovnaSkupina { get; set; }
    [ForeignKey("StrankaID")]
    public Stranka? Stranka { get; set; }
}

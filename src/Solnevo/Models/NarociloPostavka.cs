/*
 * Maps one line of an order to the NarocilaPostavke table. It is linked to Narocilo through
 * NarociloID and to Artikel through ArtikelID, and it carries its own quantity, price and stage
 * timestamps.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Solnevo.Models;

[Table("NarocilaPostavke")]
public class NarociloPostavka
{
    [Key]
    public int NarociloPostavkaID { get; set; }
    public int NarociloID { get; set; }
    public int ArtikelID { get; set; }
    public int ProizvodnoMestoID { get; set; }

    /// <summary>
    /// decimal(18,4) allows 14 integer digits and 4 decimals, so a value such as 1.25 is stored as
    /// 1.2500.
    /// </summary>
    [Column(TypeName = "decimal(18,4)")]
    public decimal Kolicina { get; set; }

    [Column(TypeName = "decimal(18,4)")]
    public decimal? Cena { get; set; }

    /// <summary>
    /// Unlike Narocilo.Status, this has no default, so it is null on a new instance.
    /// </summary>
    [MaxLength(30)] public string Status { get; set; }

    public DateTime? DatumPoslanoVMesto { get; set; }
    public DateTime? DatumZacetkaPriprave { get; set; }
    public DateTime? DatumPripravljeno { get; set; }
    public DateTime? DatumPostrezeno { get; set; }

    public int? BlagajniskiDokumentPostavkaID { get; set; }
    [MaxLength(500)] public string Opomba { get; set; }
    public int? ZaporednaSt { get; set; }
    public bool? JePredjed { get; set; }
    /// <summary>
    /// There is no DateTime.Now initializer here, so the value stays null unless it is set.
    /// </summary>
    public DateTime? DatumKreiranja { get; set; }

    [ForeignKey("NarociloID")] public Narocilo Narocilo { get; set; }
    [ForeignKey("ArtikelID")] public Artikel Artikel { get; set; }
}

/*
 * Maps one row of the Narocila table through data-annotation attributes. It holds the header
 * columns, nullable timestamps for successive stages, and navigation properties to Racun, Stranka
 * and its NarociloPostavka lines. The defaults in the property initializers are applied whenever
 * an instance is constructed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Solnevo.Models;

[Table("Narocila")]
public class Narocilo
{
    [Key]
    public int NarociloID { get; set; }
    public int RacunID { get; set; }
    public int PoslovalnicaID { get; set; }
    public int? BlagajnaID { get; set; }

    [MaxLength(50)]
    public string StevilkaNarocila { get; set; }
    public DateTime DatumNarocila { get; set; }

    [MaxLength(20)] public string OznakaMize { get; set; }
    [MaxLength(50)] public string Prostor { get; set; }
    public int? StrankaID { get; set; }
    [MaxLength(100)] public string Gost { get; set; }

    /// <summary>
    /// A new instance starts with Status "Novo" and TipNarocila "Lokal". A value read back from
    /// storage replaces these defaults.
    /// </summary>
    [MaxLength(30)] public string Status { get; set; } = "Novo";
    [MaxLength(30)] public string TipNarocila { get; set; } = "Lokal";
    /// <summary>
    /// The property is nullable, but the initializer makes new instances carry 0 rather than null.
    /// </summary>
    public int? Prioriteta { get; set; } = 0;

    public DateTime? DatumZacetkaPriprave { get; set; }
    public DateTime? DatumPripravljeno { get; set; }
    public DateTime? DatumPostrezeno { get; set; }

    public int? BlagajniskiDokumentID { get; set; }
    public int? BlagajniskiDnevnikID { get; set; }

    public int? UporabnikID { get; set; }
    public int? NatakarID { get; set; }

    [MaxLength(1000)] public string Opomba { get; set; }
    [MaxLength(500)] public string OpombaKuhinja { get; set; }

    /// <summary>
    /// Both timestamps take local DateTime.Now when the object is constructed. Nothing in this
    /// class refreshes DatumSpremembe on later edits.
    /// </summary>
    public DateTime? DatumKreiranja { get; set; } = DateTime.Now;
    public DateTime? DatumSpremembe { get; set; } = DateTime.Now;

    [ForeignKey("RacunID")] public Racun Racun { get; set; }
    [ForeignKey("StrankaID")] public Stranka Stranka { get; set; }
    /// <summary>
    /// The collection is not initialized here, so it stays null until something assigns it.
    /// </summary>
    public ICollection<NarociloPostavka> Postavke { get; set; }
}

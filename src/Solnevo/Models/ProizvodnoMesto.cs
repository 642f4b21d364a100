/*
 * Maps one row of the ProizvodnaMesta table, scoped by RacunID and PoslovalnicaID, with display
 * and ordering attributes. It has a navigation property to Racun.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Solnevo.Models;

[Table("ProizvodnaMesta")]
public class ProizvodnoMesto
{
    [Key]
    public int ProizvodnoMestoID { get; set; }
    public int RacunID { get; set; }
    public int PoslovalnicaID { get; set; }

    [MaxLength(10)] public string Sifra { get; set; }
    [MaxLength(100)] public string Naziv { get; set; }
    [MaxLength(50)] public string TipMesta { get; set; }
    [MaxLength(500)] public string Opis { get; set; }
    public bool? JeAktivno { get; set; } = true;
    /// <summary>
    /// New instances are active and have order value 0 unless they are set otherwise.
    /// </summary>
    public int? VrstniRed { get; set; } = 0;
    /// <summary>
    /// MaxLength(7) fits "#" plus six hex digits, as in the default "#3498db".
    /// </summary>
    [MaxLength(7)] public string BarvaOznake { get; set; } = "#3498db";
    public DateTime? DatumKreiranja { get; set; } = DateTime.Now;

    [ForeignKey("RacunID")] public Racun Racun { get; set; }
}

/*
 * Maps one setting row of the Nastavitve table, scoped by RacunID and identified by Kljuc. Tip
 * defaults to "String".
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Solnevo.Models;

[Table("Nastavitve")]
public class Nastavitev
{
    [Key]
    public int NastavitevID { get; set; }
    public int RacunID { get; set; }
    [MaxLength(100)] public string Kljuc { get; set; }
    /// <summary>
    /// Vrednost has no MaxLength, so this class puts no length limit on it.
    /// </summary>
    public string Vrednost { get; set; }
    [MaxLength(500)] public string Opis { get; set; }
    [MaxLength(20)] public string Tip { get; set; } = "String";
    public DateTime? DatumSpremembe { get; set; } = DateTime.Now;
}

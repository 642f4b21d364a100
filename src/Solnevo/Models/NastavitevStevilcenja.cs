/*
 * Maps a numbering configuration row scoped by RacunID, PoslovalnicaID, optional BlagajnaID and
 * Leto. It holds a prefix, a token-based format template, a separator, start and current counters,
 * and flags, all with initializer defaults.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Solnevo.Models;

[Table("NastavitveStevilcenja")]
public class NastavitevStevilcenja
{
    [Key]
    public int NastavitevID { get; set; }
    public int RacunID { get; set; }
    public int PoslovalnicaID { get; set; }
    public int? BlagajnaID { get; set; }
    public int Leto { get; set; }

    [MaxLength(20)] public string TipStevilcenja { get; set; } = "Centralno";
    [MaxLength(20)] public string Prefix { get; set; } = "RAC";
    /// <summary>
    /// The template contains brace placeholder tokens. Nothing in this class substitutes them.
    /// </summary>
    [MaxLength(50)] public string Format { get; set; } = "{PREFIX}-{POSLOVALNICA}-{BLAGAJNA}-{ZAPST}";
    [MaxLength(5)] public string Separator { get; set; } = "-";
    public int? ZacetnaStevilka { get; set; } = 1;
    /// <summary>
    /// Both counters default to 1, so a new row starts with its current counter equal to its start
    /// value.
    /// </summary>
    public int? TrenutnaStevilka { get; set; } = 1;
    public bool? ResetirajLetno { get; set; } = true;
    public bool? Aktivno { get; set; } = true;
    public DateTime? DatumKreiranja { get; set; } = DateTime.Now;
}

/*
 * Maps one token row of the RefreshTokeni table, owned by a Uporabnik through UporabnikID, with an
 * expiry and a revocation flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Solnevo.Models;

[Table("RefreshTokeni")]
public class RefreshToken
{
    [Key]
    public int TokenID { get; set; }
    public int UporabnikID { get; set; }
    [MaxLength(500)] public string Token { get; set; }
    /// <summary>
    /// Potece is a non-nullable DateTime without an initializer, so it is DateTime.MinValue until
    /// assigned.
    /// </summary>
    public DateTime Potece { get; set; }
    /// <summary>
    /// New tokens start with JePreklican set to false.
    /// </summary>
    public bool? JePreklican { get; set; } = false;
    public DateTime? DatumKreiranja { get; set; } = DateTime.Now;
    [MaxLength(50)] public string UstvarjenZIP { get; set; }

    [ForeignKey("UporabnikID")] public Uporabnik Uporabnik { get; set; }
}

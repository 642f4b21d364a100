/*
 * Maps one row of the SistemskiDnevnik table. Each row records an action, the table and record it
 * concerns, a free-form JSON payload and request details, stamped with local time on construction.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Solnevo.Models;

[Table("SistemskiDnevnik")]
public class SistemskiDnevnik
{
    [Key]
    public int DnevnikID { get; set; }
    /// <summary>
    /// RacunID, UporabnikID and ZapisID are nullable, so a row can be stored without any of them.
    /// </summary>
    public int? RacunID { get; set; }
    public int? UporabnikID { get; set; }
    [MaxLength(50)] public string Akcija { get; set; }
    [MaxLength(50)] public string Tabela { get; set; }
    public int? ZapisID { get; set; }
    /// <summary>
    /// PodatkiJSON has no MaxLength, so this class puts no length limit on the payload.
    /// </summary>
    public string PodatkiJSON { get; set; }
    [MaxLength(50)] public string IPNaslov { get; set; }
    [MaxLength(500)] public string UporabniskiAgent { get; set; }
    [MaxLength(50)] public string Naprava { get; set; }
    public DateTime? DatumAkcije { get; set; } = DateTime.Now;
}

/*
 * Entity mapped to table POSRacuniPostavke, keyed by PostavkaID, with a POSRacunID column beside
 * the key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Solnevo.Models;

[Table("POSRacuniPostavke")]
public class POSRacunPostavka
{
    [Key]
    public int PostavkaID { get; set; }
    public int POSRacunID { get; set; }
}

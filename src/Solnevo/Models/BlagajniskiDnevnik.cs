/*
 * Entity mapped to table BlagajniskiDnevniki, keyed by BlagajniskiDnevnikID alone.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Solnevo.Models;

[Table("BlagajniskiDnevniki")]
public class BlagajniskiDnevnik
{
    [Key]
    public int BlagajniskiDnevnikID { get; set; }
}

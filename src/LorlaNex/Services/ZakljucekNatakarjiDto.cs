/*
 * Carries one waiter's part of a register closing as JSON. Newtonsoft binds each property to the
 * key named in its JsonProperty attribute. Its fields match the waiter totals that the automatic
 * closing computes: turnover, VAT and base per rate, receipt count and average receipt.
 */
using Newtonsoft.Json;

namespace LorlaNex.Services;

public class ZakljucekNatakarjiDto
{
    [JsonProperty("uporabnikID")] public int UporabnikID { get; set; }
    [JsonProperty("imeNatakarja")] public string ImeNatakarja { get; set; } = null!;
    [JsonProperty("prometBruto")] public decimal PrometBruto { get; set; }
    [JsonProperty("prometNeto")] public decimal PrometNeto { get; set; }
    [JsonProperty("ddv")] public decimal DDV { get; set; }
    [JsonProperty("osnova22")] public decimal Osnova22 { get; set; }
    [JsonProperty("ddV22")] public decimal DDV22 { get; set; }
    [JsonProperty("osnova95")] public decimal Osnova95 { get; set; }
    [JsonProperty("ddV95")] public decimal DDV95 { get; set; }
    [JsonProperty("povprecniRacun")] public decimal PovprecniRacun { get; set; }
    [JsonProperty("steviloRacunov")] public int SteviloRacunov { get; set; }
}

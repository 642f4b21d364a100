using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace LorlaNex.Services
{
    public class ProstorDTO
    {
        [JsonProperty("prostorID")]
        public int ProstorID { get; set; }
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
        [JsonProperty("tipProstora")]
        public string? TipProstora { get; set; }
    }

    public class NormativDTO
    {
        [JsonProperty("normativID")]
        public int NormativID { get; set; }
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
        [JsonProperty("artikelID")]
        public int ArtikelID { get; set; }
    }

    public class CreateNormativDto
    {
        [JsonProperty("artikelID")]
        public int ArtikelID { get; set; }
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
        [JsonProperty("kolicinaKonca")]
        public decimal KolicinaKonca { get; set; }
        [JsonProperty("strosekDela")]
        public decimal StrosekDela { get; set; }
        [JsonProperty("strosekRezije")]
        public decimal StrosekRezije { get; set; }
        [JsonProperty("opomba")]
        public string? Opomba { get; set; }
        [JsonProperty("postavke")]
        public List<CreateNormativPostavkaDto>? Postavke { get; set; }
    }

    public class CreateNormativPostavkaDto
    {
        [JsonProperty("artikelID")]
        public int ArtikelID { get; set; }
        [JsonProperty("kolicina")]
        public decimal Kolicina { get; set; }
    }

    public class UpdateNormativDto
    {
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
        [JsonProperty("kolicinaKonca")]
        public decimal KolicinaKonca { get; set; }
        [JsonProperty("strosekDela")]
        public decimal StrosekDela { get; set; }
        [JsonProperty("strosekRezije")]
        public decimal StrosekRezije { get; set; }
        [JsonProperty("aktivno")]
        public bool Aktivno { get; set; }
    }

    public class DashboardDTO
    {
        [JsonProperty("dnevniPromet")]
        public decimal DnevniPromet { get; set; }
        [JsonProperty("steviloRacunov")]
        public int SteviloRacunov { get; set; }
        [JsonProperty("povprecniRacun")]
        public decimal PovprecniRacun { get; set; }
    }

    public class DnevnoPorociloDTO
    {
        [JsonProperty("datum")]
        public DateTime Datum { get; set; }
        [JsonProperty("promet")]
        public decimal Promet { get; set; }
        [JsonProperty("ddv")]
        public decimal DDV { get; set; }
    }

    public class PrometDTO
    {
        [JsonProperty("datum")]
        public DateTime Datum { get; set; }
        [JsonProperty("promet")]
        public decimal Promet { get; set; }
    }

    public class StrankaStatistikaDTO
    {
        [JsonProperty("strankaID")]
        public int StrankaID { get; set; }
        [JsonProperty("ime")]
        public string? Ime { get; set; }
        [JsonProperty("steviloNakupov")]
        public int SteviloNakupov { get; set; }
        [JsonProperty("skupniZnesek")]
        public decimal SkupniZnesek { get; set; }
    }

    public class PoslovalnicaDTO
    {
        [JsonProperty("poslovalnicaID")]
        public int PoslovalnicaID { get; set; }
        [JsonProperty("sifraPoslovalnice")]
        public string? SifraPoslovalnice { get; set; }
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
        [JsonProperty("aktivno")]
        public bool Aktivno { get; set; } = true;
    }

    public class CreatePoslovalnicaDto
    {
        [JsonProperty("sifraPoslovalnice")]
        public string? SifraPoslovalnice { get; set; }
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
        [JsonProperty("naslov")]
        public string? Naslov { get; set; }
        [JsonProperty("posta")]
        public string? Posta { get; set; }
        [JsonProperty("kraj")]
        public string? Kraj { get; set; }
        [JsonProperty("telefon")]
        public string? Telefon { get; set; }
        [JsonProperty("email")]
        public string? Email { get; set; }
        [JsonProperty("davcnaStevilka")]
        public string? DavcnaStevilka { get; set; }
        [JsonProperty("trr")]
        public string? Trr { get; set; }
        [JsonProperty("jeGlavna")]
        public bool JeGlavna { get; set; }
    }

    public class UpdatePoslovalnicaDto
    {
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
        [JsonProperty("naslov")]
        public string? Naslov { get; set; }
        [JsonProperty("posta")]
        public string? Posta { get; set; }
        [JsonProperty("kraj")]
        public string? Kraj { get; set; }
        [JsonProperty("telefon")]
        public string? Telefon { get; set; }
        [JsonProperty("email")]
        public string? Email { get; set; }
        [JsonProperty("davcnaStevilka")]
        public string? DavcnaStevilka { get; set; }
        [JsonProperty("trr")]
        public string? Trr { get; set; }
        [JsonProperty("aktivno")]
        public bool Aktivno { get; set; }
    }

    public class PredracunDTO
    {
        [JsonProperty("predracunID")]
        public int PredracunID { get; set; }
        [JsonProperty("stevilkaPredracuna")]
        public string? StevilkaPredracuna { get; set; }
        [JsonProperty("status")]
        public string? Status { get; set; }
    }

    public class PrevzemDTO
    {
        [JsonProperty("prevzemID")]
        public int PrevzemID { get; set; }
        [JsonProperty("stevilkaDokumenta")]
        public string? StevilkaDokumenta { get; set; }
        [JsonProperty("status")]
        public string? Status { get; set; }
    }

    public class CreatePrevzemDto
    {
        [JsonProperty("skladisceID")]
        public int SkladisceID { get; set; }
        [JsonProperty("dobaviteljID")]
        public int? DobaviteljID { get; set; }
        [JsonProperty("opomba")]
        public string? Opomba { get; set; }
        [JsonProperty("postavke")]
        public List<CreatePrevzemPostavkaDto>? Postavke { get; set; }
    }

    public class CreatePrevzemPostavkaDto
    {
        [JsonProperty("artikelID")]
        public int ArtikelID { get; set; }
        [JsonProperty("kolicina")]
        public decimal Kolicina { get; set; }
        [JsonProperty("nabavnaCena")]
        public decimal NabavnaCena { get; set; }
        [JsonProperty("stopnjaDDV")]
        public decimal StopnjaDDV { get; set; }
        [JsonProperty("serijskaStevilka")]
        public string? SerijskaStevilka { get; set; }
        [JsonProperty("lotNumber")]
        public string? LotNumber { get; set; }
        [JsonProperty("datumVeljavnosti")]
        public DateTime? DatumVeljavnosti { get; set; }
    }

    public class ProizvodnoMestoTiskalnikDTO
    {
        [JsonProperty("povezavaID")]
        public int PovezavaID { get; set; }
        [JsonProperty("proizvodnoMestoID")]
        public int ProizvodnoMestoID { get; set; }
        [JsonProperty("tiskalnikID")]
        public int TiskalnikID { get; set; }
    }

    public class EnotaMereDTO
    {
        [JsonProperty("enotaMereID")]
        public int EnotaMereID { get; set; }
        [JsonProperty("oznaka")]
        public string? Oznaka { get; set; }
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
    }

    public class SkupinaDTO
    {
        [JsonProperty("skupinaID")]
        public int SkupinaID { get; set; }
        [JsonProperty("sifra")]
        public string? Sifra { get; set; }
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
        [JsonProperty("opis")]
        public string? Opis { get; set; }
        [JsonProperty("parentID")]
        public int? ParentID { get; set; }
        [JsonProperty("aktivno")]
        public bool Aktivno { get; set; }
    }

    public class CreateSkupinaDto
    {
        [JsonProperty("sifra")]
        public string? Sifra { get; set; }
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
        [JsonProperty("opis")]
        public string? Opis { get; set; }
    }

    public class DobaviteljDTO
    {
        [JsonProperty("dobaviteljID")]
        public int DobaviteljID { get; set; }
        [JsonProperty("sifra")]
        public string? Sifra { get; set; }
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
    }

    public class CreateDobaviteljDto
    {
        [JsonProperty("sifra")]
        public string? Sifra { get; set; }
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
        [JsonProperty("davcnaStevilka")]
        public string? DavcnaStevilka { get; set; }
        [JsonProperty("naslov")]
        public string? Naslov { get; set; }
        [JsonProperty("posta")]
        public string? Posta { get; set; }
        [JsonProperty("kraj")]
        public string? Kraj { get; set; }
        [JsonProperty("telefon")]
        public string? Telefon { get; set; }
        [JsonProperty("email")]
        public string? Email { get; set; }
    }

    public class SkladisceDTO
    {
        [JsonProperty("skladisceID")]
        public int SkladisceID { get; set; }
        [JsonProperty("sifra")]
        public string? Sifra { get; set; }
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
        [JsonProperty("tipSkladisca")]
        public string? TipSkladisca { get; set; }
    }

    public class CreateSkladisceDto
    {
        [JsonProperty("poslovalnicaID")]
        public int? PoslovalnicaID { get; set; }
        [JsonProperty("sifra")]
        public string? Sifra { get; set; }
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
        [JsonProperty("tipSkladisca")]
        public string? TipSkladisca { get; set; }
    }

    public class ZalogaInfo
    {
        [JsonProperty("artikelID")]
        public int ArtikelID { get; set; }
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
        [JsonProperty("ean")]
        public string? EAN { get; set; }
        [JsonProperty("artikelNaziv")]
        public string? ArtikelNaziv { get; set; }
        [JsonProperty("artikelEAN")]
        public string? ArtikelEAN { get; set; }
        [JsonProperty("kolicinaNaZalogi")]
        public decimal KolicinaNaZalogi { get; set; }
        [JsonProperty("razpolozljivaKolicina")]
        public decimal RazpolozljivaKolicina { get; set; }
        [JsonProperty("minZaloga")]
        public decimal? MinZaloga { get; set; }
        [JsonProperty("optimalnaZaloga")]
        public decimal? OptimalnaZaloga { get; set; }
    }

    public class FifoZalogaDTO
    {
        [JsonProperty("zalogaFIFOID")]
        public int ZalogaFIFOID { get; set; }
        [JsonProperty("artikelID")]
        public int ArtikelID { get; set; }
        [JsonProperty("kolicina")]
        public decimal Kolicina { get; set; }
        [JsonProperty("nabavnaCena")]
        public decimal NabavnaCena { get; set; }
    }

    public class GibanjeZalogeDTO
    {
        [JsonProperty("gibanjeID")]
        public int GibanjeID { get; set; }
        [JsonProperty("artikelID")]
        public int ArtikelID { get; set; }
        [JsonProperty("kolicina")]
        public decimal Kolicina { get; set; }
        [JsonProperty("tipGibanja")]
        public string? TipGibanja { get; set; }
        [JsonProperty("datumGibanja")]
        public DateTime DatumGibanja { get; set; }
    }

    public class TiskalnikDTO
    {
        [JsonProperty("tiskalnikID")]
        public int TiskalnikID { get; set; }
        [JsonProperty("naziv")]
        public string? Naziv { get; set; }
        [JsonProperty("tipTiskalnika")]
        public string? TipTiskalnika { get; set; }
        [JsonProperty("ipNaslov")]
        public string? IpNaslov { get; set; }
        [JsonProperty("port")]
        public int? Port { get; set; }
        [JsonProperty("usbPort")]
        public string? UsbPort { get; set; }
        [JsonProperty("jeAktiven")]
        public bool JeAktiven { get; set; } = true;
    }

    public class UporabnikDTO
    {
        [JsonProperty("uporabnikID")]
        public int UporabnikID { get; set; }
        [JsonProperty("ime")]
        public string? Ime { get; set; }
        [JsonProperty("priimek")]
        public string? Priimek { get; set; }
        [JsonProperty("email")]
        public string? Email { get; set; }
        [JsonProperty("vloga")]
        public string? Vloga { get; set; }
    }

    public class CreateUporabnikDto
    {
        [JsonProperty("ime")]
        public string? Ime { get; set; }
        [JsonProperty("priimek")]
        public string? Priimek { get; set; }
        [JsonProperty("email")]
        public string? Email { get; set; }
        [JsonProperty("geslo")]
        public string? Geslo { get; set; }
        [JsonProperty("vloga")]
        public string? Vloga { get; set; }
        [JsonProperty("telefon")]
        public string? Telefon { get; set; }
    }

    public class RacunInfo
    {
        [JsonProperty("racunID")]
        public int RacunID { get; set; }
        [JsonProperty("nazivPodjetja")]
        public string? NazivPodjetja { get; set; }
        [JsonProperty("davcnaStevilka")]
        public string? DavcnaStevilka { get; set; }
        [JsonProperty("naslov")]
        public string? Naslov { get; set; }
        [JsonProperty("posta")]
        public string? Posta { get; set; }
        [JsonProperty("kraj")]
        public string? Kraj { get; set; }
        [JsonProperty("drzava")]
        public string? Drzava { get; set; }
        [JsonProperty("telefon")]
        public string? Telefon { get; set; }
        [JsonProperty("email")]
        public string? Email { get; set; }
    }

    public class StevilcenjeNastavitevDTO
    {
        [JsonProperty("nastavitevID")]
        public int NastavitevID { get; set; }
        [JsonProperty("racunID")]
        public int RacunID { get; set; }
        [JsonProperty("poslovalnicaID")]
        public int PoslovalnicaID { get; set; }
        [JsonProperty("blagajnaID")]
        public int? BlagajnaID { get; set; }
        [JsonProperty("tipStevilcenja")]
        public string? TipStevilcenja { get; set; }
        [JsonProperty("prefix")]
        public string? Prefix { get; set; }
        [JsonProperty("format")]
        public string? Format { get; set; }
        [JsonProperty("separator")]
        public string? Separator { get; set; }
        [JsonProperty("zacetnaStevilka")]
        public int ZacetnaStevilka { get; set; }
        [JsonProperty("trenutnaStevilka")]
        public int TrenutnaStevilka { get; set; }
        [JsonProperty("leto")]
        public int Leto { get; set; }
        [JsonProperty("resetirajLetno")]
        public bool ResetirajLetno { get; set; }
        [JsonProperty("aktivno")]
        public bool Aktivno { get; set; }
    }

    public class CreateZakljucekDto
    {
        [JsonProperty("racunID")]
        public int RacunID { get; set; }
        [JsonProperty("poslovalnicaID")]
        public int PoslovalnicaID { get; set; }
        [JsonProperty("blagajnaID")]
        public int BlagajnaID { get; set; }
        [JsonProperty("uporabnikID")]
        public int UporabnikID { get; set; }
        [JsonProperty("zakljucekID")]
        public int ZakljucekID { get; set; }
        [JsonProperty("zaporednaStevilka")]
        public int ZaporednaStevilka { get; set; }
        [JsonProperty("datumZakljucka")]
        public DateTime DatumZakljucka { get; set; }
        [JsonProperty("racunOd")]
        public string? RacunOd { get; set; }
        [JsonProperty("racunDo")]
        public string? RacunDo { get; set; }
        [JsonProperty("racunOdID")]
        public int? RacunOdID { get; set; }
        [JsonProperty("racunDoID")]
        public int? RacunDoID { get; set; }
        [JsonProperty("skupniPrometBruto")]
        public decimal SkupniPrometBruto { get; set; }
        [JsonProperty("skupniPrometNeto")]
        public decimal SkupniPrometNeto { get; set; }
        [JsonProperty("skupniDDV")]
        public decimal SkupniDDV { get; set; }
        [JsonProperty("skupniPopust")]
        public decimal SkupniPopust { get; set; }
        [JsonProperty("zacetnoStanjeGotovine")]
        public decimal? ZacetnoStanjeGotovine { get; set; }
        [JsonProperty("koncnoStanjeGotovine")]
        public decimal? KoncnoStanjeGotovine { get; set; }
        [JsonProperty("steviloRacunov")]
        public int SteviloRacunov { get; set; }
        [JsonProperty("steviloStornacij")]
        public int SteviloStornacij { get; set; }
        [JsonProperty("status")]
        public string? Status { get; set; }
        [JsonProperty("opomba")]
        public string? Opomba { get; set; }
        [JsonProperty("ddvSpecifikacija")]
        public ZakljucekDDVSpecDto? DdvSpecifikacija { get; set; }
        [JsonProperty("naciniPlacil")]
        public List<ZakljucekNaciniPlacilDto>? NaciniPlacil { get; set; }
        [JsonProperty("natakarji")]
        public List<ZakljucekNatakarjiDto>? Natakarji { get; set; }
    }

    public class ZakljucekDDVSpecDto
    {
        [JsonProperty("osnova22")]
        public decimal Osnova22 { get; set; }
        [JsonProperty("ddV22")]
        public decimal DDV22 { get; set; }
        [JsonProperty("skupaj22")]
        public decimal Skupaj22 { get; set; }
        [JsonProperty("osnova95")]
        public decimal Osnova95 { get; set; }
        [JsonProperty("ddV95")]
        public decimal DDV95 { get; set; }
        [JsonProperty("skupaj95")]
        public decimal Skupaj95 { get; set; }
        [JsonProperty("skupajOsnova")]
        public decimal SkupajOsnova { get; set; }
        [JsonProperty("skupajDDV")]
        public decimal SkupajDDV { get; set; }
        [JsonProperty("skupajBruto")]
        public decimal SkupajBruto { get; set; }
    }

    public class ZakljucekNaciniPlacilDto
    {
        [JsonProperty("nacinPlacilaID")]
        public int NacinPlacilaID { get; set; }
        [JsonProperty("nazivNacinaPlacila")]
        public string? NazivNacinaPlacila { get; set; }
        [JsonProperty("prometBruto")]
        public decimal PrometBruto { get; set; }
        [JsonProperty("prometNeto")]
        public decimal PrometNeto { get; set; }
        [JsonProperty("ddv")]
        public decimal DDV { get; set; }
        [JsonProperty("osnova22")]
        public decimal Osnova22 { get; set; }
        [JsonProperty("ddV22")]
        public decimal DDV22 { get; set; }
        [JsonProperty("osnova95")]
        public decimal Osnova95 { get; set; }
        [JsonProperty("ddV95")]
        public decimal DDV95 { get; set; }
        [JsonProperty("steviloTransakcij")]
        public int SteviloTransakcij { get; set; }
    }
}

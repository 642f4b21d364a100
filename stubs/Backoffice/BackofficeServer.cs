// Stand-in for the backoffice REST API server (it can't be had here): every route of
// LorlaNex.Services.ApiPoti, answered from the in-memory Podatki (seed.json). Login issues a bearer
// token that all other routes require (kept in a file when one is given, so a login outlives a restart); bodies and answers use Newtonsoft.Json and the DTOs' wire names.
using System.Globalization;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using LorlaNex.Services;
using Newtonsoft.Json;

namespace Backoffice;

public static class BackofficeServer
{
    /// <summary>Zažene strežnik na url (vrata 0 = prosta vrata); vrne aplikacijo in njen dejanski naslov.
    /// Z datoteko tokenov izdani žetoni preživijo ponovni zagon.</summary>
    public static async Task<(WebApplication App, string BaseUrl)> StartAsync(string url, string? seedPath = null, string? tokeniPot = null)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls(url);
        var app = builder.Build();
        new Streznik(app, Podatki.Nalozi(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json")), tokeniPot).Mapiraj();
        await app.StartAsync();
        return (app, app.Urls.First());
    }
}

internal sealed class Streznik
{
    private static readonly string[] Javne = { ApiPoti.Zdravje, ApiPoti.Prijava, ApiPoti.Registracija, ApiPoti.OsvezitevTokena };
    private static readonly string[] KoncanaNarocila = { "Placano", "Zakljuceno", "Stornirano", "Preklicano" };
    private static readonly JsonSerializerSettings BrezPraznih = new() { NullValueHandling = NullValueHandling.Ignore };
    private static readonly JsonSerializerSettings Zamenjaj = new() { ObjectCreationHandling = ObjectCreationHandling.Replace };

    private readonly WebApplication _app;
    private readonly Podatki _p;
    private readonly SemaphoreSlim _zaklep = new(1, 1);
    private readonly Dictionary<string, (Uporabnik Uporabnik, DateTime Potece)> _tokeni = new();
    private readonly Dictionary<string, Uporabnik> _refreshTokeni = new();
    private readonly Dictionary<int, decimal> _odprteBlagajne = new();
    private readonly string? _tokeniPot;

    public Streznik(WebApplication app, Podatki podatki, string? tokeniPot = null)
    {
        _app = app;
        _p = podatki;
        _tokeniPot = tokeniPot;
        if (tokeniPot == null || !File.Exists(tokeniPot)) return;
        var shranjeni = JsonConvert.DeserializeObject<ShranjeniTokeni>(File.ReadAllText(tokeniPot))!;
        foreach (var (token, t) in shranjeni.Tokeni)
            if (_p.Uporabniki.Find(u => u.UporabnikID == t.UporabnikID) is { } u) _tokeni[token] = (u, t.Potece);
        foreach (var (token, id) in shranjeni.Refresh)
            if (_p.Uporabniki.Find(u => u.UporabnikID == id) is { } u) _refreshTokeni[token] = u;
    }

    private sealed class ShranjeniTokeni
    {
        public Dictionary<string, (int UporabnikID, DateTime Potece)> Tokeni { get; set; } = new();
        public Dictionary<string, int> Refresh { get; set; } = new();
    }

    /// <summary>Zapiše veljavne žetone in refresh žetone v datoteko tokenov (če je dana).</summary>
    private void ShraniTokene()
    {
        if (_tokeniPot == null) return;
        File.WriteAllText(_tokeniPot, JsonConvert.SerializeObject(new ShranjeniTokeni
        {
            Tokeni = _tokeni.Where(t => t.Value.Potece >= DateTime.Now).ToDictionary(t => t.Key, t => (t.Value.Uporabnik.UporabnikID, t.Value.Potece)),
            Refresh = _refreshTokeni.ToDictionary(t => t.Key, t => t.Value.UporabnikID)
        }));
    }

    // ── Pripomočki ────────────────────────────────────────────
    private static IResult Json(object? o, int status = 200) => Results.Text(JsonConvert.SerializeObject(o), "application/json", Encoding.UTF8, status);
    private static IResult Napaka(int status, string sporocilo) => Json(new { message = sporocilo }, status);
    private static IResult Najden(object? o, string kaj) => o == null ? Napaka(404, kaj + " ne obstaja.") : Json(o);

    private static async Task<T> Telo<T>(HttpRequest r)
    {
        using var bralnik = new StreamReader(r.Body);
        return JsonConvert.DeserializeObject<T>(await bralnik.ReadToEndAsync()) ?? throw new BadHttpRequestException("Manjka telo zahtevka.");
    }

    /// <summary>Prepiše polja z istimi imeni na žici (prazna izpusti) iz vir v cilj.</summary>
    private static T Prepisi<T>(object vir, T cilj) where T : class
    {
        JsonConvert.PopulateObject(JsonConvert.SerializeObject(vir, BrezPraznih), cilj, Zamenjaj);
        return cilj;
    }

    private static int NoviId<T>(IEnumerable<T> seznam, Func<T, int> kljuc) => seznam.Select(kljuc).DefaultIfEmpty().Max() + 1;

    private static bool Ustreza(string? niz, params string?[] polja) =>
        string.IsNullOrWhiteSpace(niz) || polja.Any(p => p?.Contains(niz.Trim(), StringComparison.OrdinalIgnoreCase) == true);

    private static Uporabnik Jaz(HttpContext c) => (Uporabnik)c.Items["uporabnik"]!;

    private void Seznam<T>(string pot, Func<IEnumerable<T>> vir) => _app.MapGet(pot, () => Json(vir().ToList()));

    private void PoId<T>(string pot, List<T> seznam, Func<T, int> kljuc, string kaj) =>
        _app.MapGet(pot, (int id) => Najden(seznam.FirstOrDefault(x => kljuc(x) == id), kaj));

    private void Ustvari<TVhod, T>(string pot, List<T> seznam, Func<T, int> kljuc, Func<int, T> nov) where T : class =>
        _app.MapPost(pot, async (HttpRequest r) =>
        {
            var e = Prepisi((await Telo<TVhod>(r))!, nov(NoviId(seznam, kljuc)));
            seznam.Add(e);
            return Json(e);
        });

    private void Spremeni<TVhod, T>(string pot, List<T> seznam, Func<T, int> kljuc, string kaj) where T : class =>
        _app.MapPut(pot, async (int id, HttpRequest r) =>
        {
            var e = seznam.FirstOrDefault(x => kljuc(x) == id);
            return e == null ? Najden(null, kaj) : Json(Prepisi((await Telo<TVhod>(r))!, e));
        });

    private void Izbrisi<T>(string pot, List<T> seznam, Func<T, int> kljuc, string kaj) =>
        _app.MapDelete(pot, (int id) => seznam.RemoveAll(x => kljuc(x) == id) > 0 ? Json(new { message = kaj + " je izbrisan." }) : Najden(null, kaj));

    private List<Artikel> Artikli()
    {
        foreach (var a in _p.Artikli)
        {
            a.KolicinaNaZalogi = Zaloga(null, a.ArtikelID);
            a.EnotaMere = _p.EnoteMere.Find(e => e.EnotaMereID == a.EnotaMereID)?.Oznaka ?? a.EnotaMere;
        }
        return _p.Artikli;
    }

    private decimal Zaloga(int? skladisceId, int artikelId) =>
        _p.Zaloga.Where(g => g.ArtikelID == artikelId && (skladisceId == null || g.SkladisceID == skladisceId)).Sum(g => g.Kolicina);

    private ZalogaInfo ZalogaInfo(int? skladisceId, Artikel a)
    {
        var kolicina = Zaloga(skladisceId, a.ArtikelID);
        return new ZalogaInfo
        {
            ArtikelID = a.ArtikelID, Naziv = a.Naziv, EAN = a.EAN, ArtikelNaziv = a.Naziv, ArtikelEAN = a.EAN,
            KolicinaNaZalogi = kolicina, RazpolozljivaKolicina = kolicina, MinZaloga = a.MinZaloga, OptimalnaZaloga = a.OptimalnaZaloga
        };
    }

    private void Knjizi(int skladisceId, int artikelId, decimal kolicina, string tip, decimal nabavnaCena = 0) =>
        _p.Zaloga.Add(new Gibanje
        {
            GibanjeID = NoviId(_p.Zaloga, g => g.GibanjeID), SkladisceID = skladisceId, ArtikelID = artikelId,
            Kolicina = kolicina, TipGibanja = tip, DatumGibanja = DateTime.Now, NabavnaCena = nabavnaCena
        });

    /// <summary>Preostanek prejemov po FIFO: izdaje porabijo najstarejše prejeme.</summary>
    private static IEnumerable<FifoZalogaDTO> Fifo(IEnumerable<Gibanje> gibanja)
    {
        var izdano = -gibanja.Where(g => g.Kolicina < 0).Sum(g => g.Kolicina);
        foreach (var g in gibanja.Where(g => g.Kolicina > 0).OrderBy(g => g.DatumGibanja).ThenBy(g => g.GibanjeID))
        {
            var ostanek = Math.Max(0, g.Kolicina - izdano);
            izdano = Math.Max(0, izdano - g.Kolicina);
            if (ostanek > 0)
                yield return new FifoZalogaDTO { ZalogaFIFOID = g.GibanjeID, ArtikelID = g.ArtikelID, Kolicina = ostanek, NabavnaCena = g.NabavnaCena };
        }
    }

    private UporabnikInfo Info(Uporabnik u, int? poslovalnicaId)
    {
        var info = Prepisi(_p.Podjetja.Find(x => x.RacunID == u.RacunID) ?? new RacunInfo(), new UporabnikInfo());
        info.UporabnikID = u.UporabnikID;
        info.RacunID = u.RacunID;
        info.PoslovalnicaID = poslovalnicaId;
        info.PoslovalnicaNaziv = _p.Poslovalnice.Find(x => x.PoslovalnicaID == poslovalnicaId)?.Naziv;
        info.Email = u.Email;
        info.Ime = u.Ime;
        info.Priimek = u.Priimek;
        info.Vloga = u.Vloga;
        return info;
    }

    private LoginResponse Izdaj(Uporabnik u, int? poslovalnicaId)
    {
        var odgovor = new LoginResponse
        {
            Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)),
            RefreshToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)),
            Potece = DateTime.Now.AddHours(8),
            Uporabnik = Info(u, poslovalnicaId ?? u.PoslovalnicaID)
        };
        _tokeni[odgovor.Token] = (u, odgovor.Potece);
        _refreshTokeni[odgovor.RefreshToken] = u;
        ShraniTokene();
        return odgovor;
    }

    private Uporabnik? Prijavljen(HttpContext c)
    {
        var glava = c.Request.Headers.Authorization.ToString();
        if (!glava.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ||
            !_tokeni.TryGetValue(glava[7..].Trim(), out var t) || t.Potece < DateTime.Now)
            return null;
        c.Items["uporabnik"] = t.Uporabnik;
        return t.Uporabnik;
    }

    private string NaslednjaStevilka(int blagajnaId)
    {
        var blagajna = _p.Blagajne.Find(b => b.BlagajnaID == blagajnaId);
        var s = _p.Stevilcenje.Find(x => x.BlagajnaID == blagajnaId && x.Aktivno);
        var n = s != null ? ++s.TrenutnaStevilka : _p.PosRacuni.Count(r => r.BlagajnaID == blagajnaId) + 1;
        return (s?.Prefix ?? (blagajna?.SifraBlagajne ?? blagajnaId.ToString()) + "-") + n;
    }

    private PosRacun Shrani(PosRacun racun, Uporabnik u)
    {
        racun.PosRacunID = NoviId(_p.PosRacuni, r => r.PosRacunID);
        racun.RacunID = u.RacunID;
        racun.UporabnikID = u.UporabnikID;
        racun.UporabnikIme = $"{u.Ime} {u.Priimek}".Trim();
        var postavkaId = _p.PosRacuni.SelectMany(r => r.Postavke).Select(p => p.PostavkaID).DefaultIfEmpty().Max();
        var placiloId = _p.PosRacuni.SelectMany(r => r.Placila).Select(p => p.PlaciloID).DefaultIfEmpty().Max();
        racun.Postavke.ForEach(p => p.PostavkaID = ++postavkaId);
        racun.Placila.ForEach(p => p.PlaciloID = ++placiloId);
        _p.PosRacuni.Add(racun);
        return racun;
    }

    private string? NazivNacina(int nacinPlacilaId) => _p.NaciniPlacila.Find(n => n.NacinPlacilaID == nacinPlacilaId)?.Naziv;

    /// <summary>Blagajniški račun: cene in DDV iz artiklov, številka iz številčenja blagajne, zaloga se zmanjša.</summary>
    private IResult IzdajBlagajniski(CreateBlagajniskiRacunDto d, Uporabnik u)
    {
        var blagajna = _p.Blagajne.Find(b => b.BlagajnaID == d.BlagajnaID);
        var postavke = (d.Postavke ?? new()).Select(p => (Vhod: p, Artikel: _p.Artikli.Find(a => a.ArtikelID == p.ArtikelID))).ToList();
        if (blagajna == null || postavke.Any(p => p.Artikel == null))
            return Napaka(400, "Neznana blagajna ali artikel.");

        var racun = new PosRacun
        {
            PoslovalnicaID = blagajna.PoslovalnicaID, BlagajnaID = blagajna.BlagajnaID, StrankaID = d.StrankaID,
            StevilkaRacuna = NaslednjaStevilka(blagajna.BlagajnaID), Status = "Placano", DatumIzdaje = DateTime.Now,
            Postavke = postavke.Select(p => new PosRacunDetailPostavkaDto
            {
                ArtikelID = p.Artikel!.ArtikelID, ArtikelNaziv = p.Artikel.Naziv, ArtikelSifra = p.Artikel.Sifra, Kolicina = p.Vhod.Kolicina,
                ProdajnaCena = p.Artikel.ProdajnaCena, StopnjaDDV = p.Artikel.StopnjaDDV, ZnesekSkupaj = Math.Round(p.Vhod.Kolicina * p.Artikel.ProdajnaCena, 2)
            }).ToList(),
            Placila = (d.Placila ?? new()).Select(p => new PosRacunDetailPlaciloDto { NacinPlacilaID = p.NacinPlacilaID, NacinPlacilaNaziv = NazivNacina(p.NacinPlacilaID), Znesek = p.Znesek }).ToList()
        };
        racun.ZnesekSkupaj = (double)racun.Postavke.Sum(p => p.ZnesekSkupaj);
        racun.PlaciloZnesek = (double)racun.Placila.Sum(p => p.Znesek);
        postavke.ForEach(p => Knjizi(d.SkladisceID, p.Vhod.ArtikelID, -p.Vhod.Kolicina, "Prodaja"));
        return Json(Shrani(racun, u));
    }

    /// <summary>Glava in postavke naročila iz telesa; obstoječe postavke istega artikla obdržijo ID in status.</summary>
    private void PrepisiNarocilo(NarociloDTO n, CreateNarociloDto d)
    {
        var stare = n.Postavke ?? new();
        var postavkaId = _p.Narocila.SelectMany(x => x.Postavke ?? new()).Select(p => p.NarociloPostavkaID).DefaultIfEmpty().Max();
        Prepisi(d, n);
        foreach (var p in n.Postavke ??= new())
        {
            var stara = stare.FirstOrDefault(s => s.ArtikelID == p.ArtikelID);
            stare.Remove(stara!);
            p.NarociloPostavkaID = stara?.NarociloPostavkaID ?? ++postavkaId;
            p.Status = stara?.Status ?? "Novo";
            p.ArtikelNaziv = _p.Artikli.Find(a => a.ArtikelID == p.ArtikelID)?.Naziv;
            p.ProizvodnoMestoID = _p.ArtikelProizvodnaMesta.Where(x => x.ArtikelID == p.ArtikelID)
                .OrderByDescending(x => x.JePrivzeto).ThenBy(x => x.VrstniRed).Select(x => (int?)x.ProizvodnoMestoID).FirstOrDefault();
        }
    }

    private IEnumerable<PosRacun> Prodaja(DateTime? od, DateTime? @do) =>
        _p.PosRacuni.Where(r => r.Status != "Stornirano" && (od == null || r.DatumIzdaje >= od) && (@do == null || r.DatumIzdaje <= @do));

    private static string Stevke(string? s) => new((s ?? "").Where(char.IsDigit).ToArray());

    // ── Poti ──────────────────────────────────────────────────
    public void Mapiraj()
    {
        _app.Use(async (c, next) =>
        {
            await _zaklep.WaitAsync();
            try
            {
                if (!Javne.Any(j => string.Equals(c.Request.Path.Value, "/" + j, StringComparison.OrdinalIgnoreCase)) && Prijavljen(c) == null)
                    await Napaka(401, "Manjka ali neveljaven žeton.").ExecuteAsync(c);
                else
                    await next(c);
            }
            finally { _zaklep.Release(); }
        });

        MapirajPrijavo();
        MapirajSifrante();
        MapirajRacune();
        MapirajNarocila();
        MapirajZalogo();
        MapirajStatistiko();
    }

    private void MapirajPrijavo()
    {
        _app.MapGet(ApiPoti.Zdravje, () => Json(new { status = "OK", cas = DateTime.Now }));

        _app.MapPost(ApiPoti.Prijava, async (HttpRequest r) =>
        {
            var d = await Telo<LoginRequest>(r);
            var u = _p.Uporabniki.Find(x => string.Equals(x.Email, d.Email?.Trim(), StringComparison.OrdinalIgnoreCase) && x.Geslo == d.Geslo);
            return u == null ? Napaka(401, "Napačen email ali geslo.") : Json(Izdaj(u, d.PoslovalnicaID));
        });

        _app.MapPost(ApiPoti.OsvezitevTokena, async (HttpRequest r) =>
        {
            var d = await Telo<RefreshTokenRequest>(r);
            if (!_refreshTokeni.Remove(d.RefreshToken ?? "", out var u))
                return Napaka(401, "Neveljaven refresh token.");
            var nov = Izdaj(u, null);
            return Json(new TokenRefreshResponse { Token = nov.Token, RefreshToken = nov.RefreshToken, Potece = nov.Potece });
        });

        _app.MapPost(ApiPoti.Registracija, async (HttpRequest r) =>
        {
            var d = await Telo<RegisterRequest>(r);
            if (_p.Uporabniki.Any(x => string.Equals(x.Email, d.Email, StringComparison.OrdinalIgnoreCase)))
                return Napaka(409, "Uporabnik s tem emailom že obstaja.");
            var racunId = NoviId(_p.Podjetja, x => x.RacunID);
            _p.Podjetja.Add(new RacunInfo { RacunID = racunId, NazivPodjetja = d.NazivPodjetja, Email = d.Email });
            _p.Uporabniki.Add(new Uporabnik
            {
                UporabnikID = NoviId(_p.Uporabniki, x => x.UporabnikID), RacunID = racunId,
                Email = d.Email, Geslo = d.Geslo, Ime = d.Ime, Priimek = d.Priimek, Vloga = "Admin"
            });
            return Json(new RegisterResponse { Message = "Račun je ustvarjen.", RacunID = racunId });
        });

        _app.MapGet(ApiPoti.TrenutniUporabnik, (HttpContext c) => Json(Info(Jaz(c), Jaz(c).PoslovalnicaID)));

        _app.MapPost(ApiPoti.Odjava, (HttpContext c) =>
        {
            _tokeni.Remove(c.Request.Headers.Authorization.ToString()[7..].Trim());
            ShraniTokene();
            return Json(new { message = "Odjava je uspela." });
        });

        _app.MapGet(ApiPoti.RacunInfo, (HttpContext c) => Najden(_p.Podjetja.Find(x => x.RacunID == Jaz(c).RacunID), "Podjetje"));

        Seznam(ApiPoti.Uporabniki, () => _p.Uporabniki);
        Ustvari<CreateUporabnikDto, Uporabnik>(ApiPoti.Uporabniki, _p.Uporabniki, x => x.UporabnikID,
            id => new Uporabnik { UporabnikID = id, RacunID = _p.Podjetja.First().RacunID });
        Spremeni<CreateUporabnikDto, Uporabnik>(ApiPoti.Uporabnik, _p.Uporabniki, x => x.UporabnikID, "Uporabnik");
        Izbrisi(ApiPoti.Uporabnik, _p.Uporabniki, x => x.UporabnikID, "Uporabnik");
    }

    private void MapirajSifrante()
    {
        _app.MapGet(ApiPoti.Artikli, (string? iskanje) => Json(Artikli().Where(a => Ustreza(iskanje, a.Naziv, a.Sifra, a.EAN)).ToList()));
        _app.MapGet(ApiPoti.Artikel, (int id) => Najden(Artikli().Find(a => a.ArtikelID == id), "Artikel"));
        Ustvari<CreateArtikelDto, Artikel>(ApiPoti.Artikli, _p.Artikli, x => x.ArtikelID, id => new Artikel { ArtikelID = id, Aktivno = true, TipArtikla = "Blago" });
        Spremeni<UpdateArtikelDto, Artikel>(ApiPoti.Artikel, _p.Artikli, x => x.ArtikelID, "Artikel");
        Izbrisi(ApiPoti.Artikel, _p.Artikli, x => x.ArtikelID, "Artikel");
        _app.MapPost(ApiPoti.IskanjeArtiklov, async (HttpRequest r) =>
        {
            var d = await Telo<IskanjeArtiklovDto>(r);
            return Json(Artikli().Where(a => Ustreza(d.IskalniNiz, a.Naziv, a.Sifra, a.EAN)
                && (d.SkupinaNabavnaID == null || a.SkupinaNabavnaID == d.SkupinaNabavnaID)
                && (d.SkupinaProdajnaID == null || a.SkupinaProdajnaID == d.SkupinaProdajnaID)
                && (!d.SamoAktivni || a.Aktivno) && (!d.SamoNaZalogi || a.KolicinaNaZalogi > 0)).ToList());
        });
        _app.MapGet(ApiPoti.ArtikelProizvodnaMesta, (int racunId, HttpContext c) =>
            Json(racunId == Jaz(c).RacunID ? _p.ArtikelProizvodnaMesta : new List<ArtikelProizvodnoMestoDTO>()));

        Seznam(ApiPoti.Poslovalnice, () => _p.Poslovalnice);
        PoId(ApiPoti.Poslovalnica, _p.Poslovalnice, x => x.PoslovalnicaID, "Poslovalnica");
        Ustvari<CreatePoslovalnicaDto, PoslovalnicaDTO>(ApiPoti.Poslovalnice, _p.Poslovalnice, x => x.PoslovalnicaID, id => new PoslovalnicaDTO { PoslovalnicaID = id });
        Spremeni<UpdatePoslovalnicaDto, PoslovalnicaDTO>(ApiPoti.Poslovalnica, _p.Poslovalnice, x => x.PoslovalnicaID, "Poslovalnica");
        Izbrisi(ApiPoti.Poslovalnica, _p.Poslovalnice, x => x.PoslovalnicaID, "Poslovalnica");

        _app.MapGet(ApiPoti.BlagajnePoslovalnice, (int poslovalnicaId) => Json(_p.Blagajne.Where(b => b.PoslovalnicaID == poslovalnicaId).ToList()));
        Ustvari<CreateBlagajnaDto, BlagajnaDTO>(ApiPoti.Blagajne, _p.Blagajne, x => x.BlagajnaID, id => new BlagajnaDTO { BlagajnaID = id, Aktivno = true });
        _app.MapPost(ApiPoti.OdpriBlagajno, async (int id, HttpRequest r) =>
        {
            if (!_p.Blagajne.Exists(b => b.BlagajnaID == id)) return Najden(null, "Blagajna");
            var d = await Telo<StanjeBlagajneRequest>(r);
            _odprteBlagajne[id] = d.Znesek;
            return Json(new { blagajnaID = id, status = "Odprta", zacetnoStanje = d.Znesek });
        });
        _app.MapPost(ApiPoti.ZakljuciBlagajno, async (int id, HttpRequest r) =>
        {
            var d = await Telo<StanjeBlagajneRequest>(r);
            return _odprteBlagajne.Remove(id, out var zacetno)
                ? Json(new { blagajnaID = id, status = "Zaprta", zacetnoStanje = zacetno, koncnoStanje = d.Znesek })
                : Napaka(409, "Blagajna ni odprta.");
        });
        _app.MapGet(ApiPoti.StevilcenjeNastavitve, (int? poslovalnicaId, int? blagajnaId, int? leto) => Json(_p.Stevilcenje.Where(s =>
            (poslovalnicaId == null || s.PoslovalnicaID == poslovalnicaId) && (blagajnaId == null || s.BlagajnaID == blagajnaId) && (leto == null || s.Leto == leto)).ToList()));

        Seznam(ApiPoti.NaciniPlacil, () => _p.NaciniPlacila);
        PoId(ApiPoti.NacinPlacila, _p.NaciniPlacila, x => x.NacinPlacilaID, "Način plačila");
        _app.MapGet(ApiPoti.NacinPlacilaSifra, (string sifra) => Najden(_p.NaciniPlacila.Find(n => string.Equals(n.Sifra, sifra, StringComparison.OrdinalIgnoreCase)), "Način plačila"));
        Seznam(ApiPoti.AktivniNaciniPlacil, () => _p.NaciniPlacila.Where(n => n.Aktivno));
        Seznam(ApiPoti.GotovinaNaciniPlacil, () => _p.NaciniPlacila.Where(n => n.Aktivno && n.JeGotovina));
        Seznam(ApiPoti.KarticaNaciniPlacil, () => _p.NaciniPlacila.Where(n => n.Aktivno && n.JeKartica));
        Ustvari<CreateNacinPlacilaDTO, NacinPlacilaDTO>(ApiPoti.NaciniPlacil, _p.NaciniPlacila, x => x.NacinPlacilaID, id => new NacinPlacilaDTO { NacinPlacilaID = id });
        Spremeni<UpdateNacinPlacilaDTO, NacinPlacilaDTO>(ApiPoti.NacinPlacila, _p.NaciniPlacila, x => x.NacinPlacilaID, "Način plačila");
        Izbrisi(ApiPoti.NacinPlacila, _p.NaciniPlacila, x => x.NacinPlacilaID, "Način plačila");

        _app.MapGet(ApiPoti.Stranke, (string? iskanje) => Json(_p.Stranke.Where(s => Ustreza(iskanje, s.SifraStranke, s.Ime, s.Priimek, s.NazivPodjetja, s.Email, s.Telefon)).ToList()));
        PoId(ApiPoti.Stranka, _p.Stranke, x => x.StrankaID, "Stranka");
        Ustvari<CreateStrankaDto, StrankaDTO>(ApiPoti.Stranke, _p.Stranke, x => x.StrankaID, id => new StrankaDTO { StrankaID = id });
        Seznam(ApiPoti.CenovneSkupine, () => _p.CenovneSkupine);
        Ustvari<CreateCenovnaSkupinaDto, CenovnaSkupinaDTO>(ApiPoti.CenovneSkupine, _p.CenovneSkupine, x => x.CenovnaSkupinaID, id => new CenovnaSkupinaDTO { CenovnaSkupinaID = id, JePOS = true });
        Seznam(ApiPoti.Ceniki, () => _p.Ceniki);
        Ustvari<CreateCenikDto, CenikDTO>(ApiPoti.Ceniki, _p.Ceniki, x => x.CenikID, id => new CenikDTO { CenikID = id, Aktivno = true, VeljavnostOd = DateTime.Today });
        Seznam(ApiPoti.HappyHours, () => _p.HappyHours);
        Ustvari<CreateHappyHourDto, HappyHourDTO>(ApiPoti.HappyHours, _p.HappyHours, x => x.HappyHourID, id => new HappyHourDTO { HappyHourID = id, Aktivno = true });

        Seznam(ApiPoti.Delavci, () => _p.Delavci);
        PoId(ApiPoti.Delavec, _p.Delavci, x => x.DelavecID, "Delavec");
        Ustvari<CreateDelavecDto, DelavecDTO>(ApiPoti.Delavci, _p.Delavci, x => x.DelavecID, id => new DelavecDTO { DelavecID = id });
        Spremeni<CreateDelavecDto, DelavecDTO>(ApiPoti.Delavec, _p.Delavci, x => x.DelavecID, "Delavec");
        Izbrisi(ApiPoti.Delavec, _p.Delavci, x => x.DelavecID, "Delavec");
        _app.MapPost(ApiPoti.PreveriPin, async (HttpRequest r) =>
        {
            var pin = (await Telo<PinRequest>(r)).Pin;
            var delavec = _p.Delavci.Find(x => !string.IsNullOrEmpty(x.PIN) && x.PIN == pin);
            return delavec == null ? Napaka(404, "Napačen PIN.") : Json(delavec);
        });

        Seznam(ApiPoti.ProizvodnaMesta, () => _p.ProizvodnaMesta);
        Ustvari<CreateProizvodnoMestoDto, ProizvodnoMestoDTO>(ApiPoti.ProizvodnaMesta, _p.ProizvodnaMesta, x => x.ProizvodnoMestoID, id => new ProizvodnoMestoDTO { ProizvodnoMestoID = id });
        Seznam(ApiPoti.KdsZasloni, () => _p.KdsZasloni);
        PoId(ApiPoti.KdsZaslon, _p.KdsZasloni, x => x.ZaslonID, "KDS zaslon");
        _app.MapGet(ApiPoti.KdsZasloniProizvodnegaMesta, (int proizvodnoMestoId) => Json(_p.KdsZasloni.Where(z => z.ProizvodnoMestoID == proizvodnoMestoId).ToList()));
        Seznam(ApiPoti.Tiskalniki, () => _p.Tiskalniki);
        PoId(ApiPoti.Tiskalnik, _p.Tiskalniki, x => x.TiskalnikID, "Tiskalnik");
        Seznam(ApiPoti.ProizvodnaMestaTiskalniki, () => _p.ProizvodnaMestaTiskalniki);
        _app.MapGet(ApiPoti.TiskalnikiProizvodnegaMesta, (int proizvodnoMestoId) => Json(_p.ProizvodnaMestaTiskalniki.Where(x => x.ProizvodnoMestoID == proizvodnoMestoId).ToList()));
        Seznam(ApiPoti.Prostori, () => _p.Prostori);

        Seznam(ApiPoti.EnoteMere, () => _p.EnoteMere);
        Seznam(ApiPoti.SkupineNabavne, () => _p.SkupineNabavne);
        Ustvari<CreateSkupinaDto, SkupinaDTO>(ApiPoti.SkupineNabavne, _p.SkupineNabavne, x => x.SkupinaID, id => new SkupinaDTO { SkupinaID = id, Aktivno = true });
        Seznam(ApiPoti.SkupineProdajne, () => _p.SkupineProdajne);
        Ustvari<CreateSkupinaDto, SkupinaDTO>(ApiPoti.SkupineProdajne, _p.SkupineProdajne, x => x.SkupinaID, id => new SkupinaDTO { SkupinaID = id, Aktivno = true });
        Seznam(ApiPoti.SkupineProdajneGlavne, () => _p.SkupineProdajne.Where(s => s.ParentID == null));
        _app.MapGet(ApiPoti.SkupineProdajnePodskupine, (int parentId) => Json(_p.SkupineProdajne.Where(s => s.ParentID == parentId).ToList()));
        Seznam(ApiPoti.SkupineProdajneHierarhija, () => _p.SkupineProdajne.Select(s => Prepisi(s, new SkupinaHierarhijaDTO
        {
            JeGlavna = s.ParentID == null ? 1 : 0,
            SteviloPodskupin = _p.SkupineProdajne.Count(x => x.ParentID == s.SkupinaID)
        })));
        Seznam(ApiPoti.Dobavitelji, () => _p.Dobavitelji);
        Ustvari<CreateDobaviteljDto, DobaviteljDTO>(ApiPoti.Dobavitelji, _p.Dobavitelji, x => x.DobaviteljID, id => new DobaviteljDTO { DobaviteljID = id });
        Seznam(ApiPoti.Skladisca, () => _p.Skladisca);
        Ustvari<CreateSkladisceDto, SkladisceDTO>(ApiPoti.Skladisca, _p.Skladisca, x => x.SkladisceID, id => new SkladisceDTO { SkladisceID = id });

        _app.MapGet(ApiPoti.FursSlovenijaSync, (int? poslovalnicaId, int? blagajnaId) => Json(new FursSlovenijaSyncResponse
        {
            Settings = _p.Furs.Settings,
            Premises = _p.Furs.Premises?.Where(x => poslovalnicaId == null || x.PoslovalnicaID == poslovalnicaId).ToList(),
            Devices = _p.Furs.Devices?.Where(x => (poslovalnicaId == null || x.PoslovalnicaID == poslovalnicaId) && (blagajnaId == null || x.BlagajnaID == blagajnaId)).ToList()
        }));
    }

    private void MapirajRacune()
    {
        _app.MapPost(ApiPoti.PosRacuni, async (HttpRequest r) =>
        {
            var d = await Telo<CreatePosRacunDto>(r);
            var racun = Prepisi(d, new PosRacun());
            racun.DatumIzdaje ??= DateTime.Now;
            racun.Status ??= "Placano";
            racun.StevilkaRacuna ??= NaslednjaStevilka(d.BlagajnaID);
            racun.Postavke = (d.Postavke ?? new()).Select(p => new PosRacunDetailPostavkaDto
            {
                ArtikelID = p.ArtikelID, ArtikelNaziv = p.Naziv, ArtikelSifra = _p.Artikli.Find(a => a.ArtikelID == p.ArtikelID)?.Sifra, Kolicina = p.Kolicina,
                ProdajnaCena = p.Cena, StopnjaDDV = p.DDV, Popust = p.Popust, ZnesekSkupaj = p.ZnesekSkupaj, Opomba = p.Opomba
            }).ToList();
            racun.Placila = (d.Placila ?? new()).Select(p => new PosRacunDetailPlaciloDto { NacinPlacilaID = p.NacinPlacilaID, NacinPlacilaNaziv = NazivNacina(p.NacinPlacilaID), Znesek = p.Znesek }).ToList();
            return Json(Shrani(racun, Jaz(r.HttpContext)));
        });
        _app.MapGet(ApiPoti.PosRacuni, (DateTime? od, DateTime? @do, string? status) =>
            Json(_p.PosRacuni.Where(r => (od == null || r.DatumIzdaje >= od) && (@do == null || r.DatumIzdaje <= @do) && (status == null || r.Status == status)).ToList()));
        PoId(ApiPoti.PosRacun, _p.PosRacuni, x => x.PosRacunID, "Račun");
        _app.MapGet(ApiPoti.PosRacunDetail, (int id) =>
        {
            var r = _p.PosRacuni.Find(x => x.PosRacunID == id);
            return Najden(r == null ? null : new PosRacunDetailResponse { Racun = r, Postavke = r.Postavke, Placila = r.Placila }, "Račun");
        });
        _app.MapPut(ApiPoti.PosRacunStatus, async (int id, HttpRequest req) =>
        {
            var r = _p.PosRacuni.Find(x => x.PosRacunID == id);
            if (r == null) return Najden(null, "Račun");
            r.Status = (await Telo<StatusRequest>(req)).Status;
            return Json(new { posRacunID = id, status = r.Status });
        });

        _app.MapPost(ApiPoti.BlagajniskiRacuni, async (HttpRequest r) => IzdajBlagajniski(await Telo<CreateBlagajniskiRacunDto>(r), Jaz(r.HttpContext)));
        PoId(ApiPoti.BlagajniskiRacun, _p.PosRacuni, x => x.PosRacunID, "Račun");

        Seznam(ApiPoti.Predracuni, () => _p.Predracuni);
        _app.MapPost(ApiPoti.Predracuni, () =>
        {
            var id = NoviId(_p.Predracuni, x => x.PredracunID);
            var predracun = new PredracunDTO { PredracunID = id, StevilkaPredracuna = $"PR-{id}", Status = "Odprt" };
            _p.Predracuni.Add(predracun);
            return Json(predracun);
        });
        _app.MapPost(ApiPoti.PretvoriPredracun, async (int id, HttpContext c) =>
        {
            var predracun = _p.Predracuni.Find(x => x.PredracunID == id);
            if (predracun == null) return Najden(null, "Predračun");
            if (predracun.Status == "Pretvorjen") return Napaka(409, "Predračun je že pretvorjen v račun.");
            var odgovor = IzdajBlagajniski(await Telo<CreateBlagajniskiRacunDto>(c.Request), Jaz(c));
            if (odgovor is IStatusCodeHttpResult { StatusCode: 200 }) predracun.Status = "Pretvorjen";
            return odgovor;
        });

        _app.MapPost(ApiPoti.Zakljucki, async (HttpRequest r) =>
        {
            var d = await Telo<CreateZakljucekDto>(r);
            d.ZakljucekID = NoviId(_p.Zakljucki, x => x.ZakljucekID);
            _p.Zakljucki.Add(d);
            return Json(new { zakljucekID = d.ZakljucekID });
        });

        // FURS: ZOI (MD5 nad podatki računa), EOR in QR (ZOI desetiško + davčna + čas + kontrolna števka), kot jih vrne FURS.
        _app.MapPost(ApiPoti.FursSlovenijaPotrdi, async (HttpRequest r) =>
        {
            var d = await Telo<FursPotrdiRacunRequest>(r);
            var nastavitve = _p.Furs.Settings;
            if (nastavitve?.Aktivno != true)
                return Json(new FursPotrdiRacunResponse { Required = false, FursStatus = "NiPotrebno" });
            var naprava = _p.Furs.Devices?.Find(x => x.BlagajnaID == d.BlagajnaID);
            if (naprava == null)
                return Json(new FursPotrdiRacunResponse { Required = true, Naknadno = true, FursStatus = "Napaka", FursNapaka = "Blagajna ni prijavljena pri FURS.", FursOkolje = nastavitve.Okolje });

            var datum = d.DatumIzdaje ?? DateTime.Now;
            var davcna = Stevke(nastavitve.DavcnaStevilka);
            // The ZOI here is an MD5 hash taken directly over the joined invoice data. FURS
            // instead takes the MD5 of an RSA signature of that data, made with the issuer's
            // certificate, so these ZOI values will not match real ones. Likewise, the EOR set
            // below is a random GUID made locally rather than one assigned by FURS.
            var zoi = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(
                $"{davcna}{datum:dd.MM.yyyy HH:mm:ss}{d.StevilkaRacuna}{naprava.PoslovniProstorOznaka}{naprava.ElektronskaNapravaOznaka}{d.ZnesekSkupaj.ToString("0.00", CultureInfo.InvariantCulture)}"))).ToLowerInvariant();
            var qr = BigInteger.Parse("0" + zoi, NumberStyles.HexNumber).ToString().PadLeft(39, '0') + davcna + datum.ToString("yyMMddHHmmss");
            var odgovor = new FursPotrdiRacunResponse
            {
                Success = true, Required = true, ZOI = zoi, EOR = Guid.NewGuid().ToString(), QRVsebina = qr + qr.Sum(z => z - '0') % 10,
                FursStatus = "Potrjen", FursOkolje = nastavitve.Okolje
            };
            var racun = _p.PosRacuni.Find(x => x.StevilkaRacuna == d.StevilkaRacuna && x.BlagajnaID == d.BlagajnaID);
            if (racun != null)
            {
                racun.JeFiskaliziran = true;
                racun.EOR = odgovor.EOR;
                racun.FursStatus = odgovor.FursStatus;
                racun.FursOkolje = odgovor.FursOkolje;
            }
            return Json(odgovor);
        });
    }

    private void MapirajNarocila()
    {
        Seznam(ApiPoti.AktivnaNarocila, () => _p.Narocila.Where(n => !KoncanaNarocila.Contains(n.Status)));
        PoId(ApiPoti.Narocilo, _p.Narocila, x => x.NarociloID, "Naročilo");
        _app.MapGet(ApiPoti.NarociloPoStevilki, (int poslovalnicaId, string stevilka, int? blagajnaId) => Najden(_p.Narocila.LastOrDefault(n =>
            n.PoslovalnicaID == poslovalnicaId && (blagajnaId == null || n.BlagajnaID == blagajnaId) && n.StevilkaNarocila == stevilka), "Naročilo"));
        _app.MapPost(ApiPoti.Narocila, async (HttpRequest r) =>
        {
            var n = new NarociloDTO { NarociloID = NoviId(_p.Narocila, x => x.NarociloID), Status = "Novo", DatumKreiranja = DateTime.Now };
            PrepisiNarocilo(n, await Telo<CreateNarociloDto>(r));
            n.StevilkaNarocila ??= $"N{n.NarociloID}";
            _p.Narocila.Add(n);
            return Json(n);
        });
        _app.MapPut(ApiPoti.Narocilo, async (int id, HttpRequest r) =>
        {
            var n = _p.Narocila.Find(x => x.NarociloID == id);
            if (n == null) return Najden(null, "Naročilo");
            PrepisiNarocilo(n, await Telo<CreateNarociloDto>(r));
            return Json(n);
        });
        _app.MapPut(ApiPoti.NarociloStatus, async (int id, HttpRequest r) =>
        {
            var n = _p.Narocila.Find(x => x.NarociloID == id);
            if (n == null) return Najden(null, "Naročilo");
            n.Status = (await Telo<StatusRequest>(r)).Status;
            return Json(new { narociloID = id, status = n.Status });
        });
        _app.MapPost(ApiPoti.PostreziNarocilo, (int id) =>
        {
            var n = _p.Narocila.Find(x => x.NarociloID == id);
            if (n == null) return Najden(null, "Naročilo");
            n.Status = "Postrezeno";
            return Json(new { narociloID = id, status = n.Status });
        });

        // Kuhinja označi postavko kot pripravljeno: nastane KDS obvestilo za blagajno naročila.
        _app.MapPost(ApiPoti.PostavkaPripravljena, (int postavkaId, HttpContext c) =>
        {
            var n = _p.Narocila.Find(x => x.Postavke?.Any(p => p.NarociloPostavkaID == postavkaId) == true);
            if (n == null) return Najden(null, "Postavka naročila");
            var p = n.Postavke!.First(x => x.NarociloPostavkaID == postavkaId);
            p.Status = "Pripravljeno";
            if (n.Postavke!.All(x => x.Status == "Pripravljeno")) n.Status = "Pripravljeno";
            _p.KdsObvestila.Add(new KdsObvestiloDTO
            {
                ObvestiloID = NoviId(_p.KdsObvestila, o => o.ObvestiloID), RacunID = Jaz(c).RacunID, PoslovalnicaID = n.PoslovalnicaID ?? 0, BlagajnaID = n.BlagajnaID,
                NarociloID = n.NarociloID, NarociloPostavkaID = p.NarociloPostavkaID, ArtikelID = p.ArtikelID, ProizvodnoMestoID = p.ProizvodnoMestoID,
                Tip = "PostavkaPripravljena", Naslov = "Pripravljeno",
                Sporocilo = $"{p.ArtikelNaziv} ({p.Kolicina:0.##}x) za {(string.IsNullOrEmpty(n.OznakaMize) ? "naročilo " + n.StevilkaNarocila : "mizo " + n.OznakaMize)} je pripravljeno.",
                StevilkaNarocila = n.StevilkaNarocila, OznakaMize = n.OznakaMize, ArtikelNaziv = p.ArtikelNaziv, Kolicina = p.Kolicina, DatumKreiranja = DateTime.Now
            });
            return Json(new { narociloPostavkaID = postavkaId, status = p.Status });
        });
        _app.MapGet(ApiPoti.KdsObvestila, (int? lastId, int? poslovalnicaId, int? blagajnaId) => Json(_p.KdsObvestila.Where(o => o.ObvestiloID > (lastId ?? 0)
            && (poslovalnicaId == null || o.PoslovalnicaID == poslovalnicaId) && (blagajnaId == null || o.BlagajnaID == null || o.BlagajnaID == blagajnaId)).ToList()));
    }

    private void MapirajZalogo()
    {
        _app.MapGet(ApiPoti.ZalogaSkladisca, (int skladisceId) => Json(Artikli()
            .Where(a => _p.Zaloga.Exists(g => g.SkladisceID == skladisceId && g.ArtikelID == a.ArtikelID)).Select(a => ZalogaInfo(skladisceId, a)).ToList()));
        _app.MapGet(ApiPoti.ZalogaArtikla, (int artikelId, int? skladisceId) =>
            Najden(_p.Artikli.Find(a => a.ArtikelID == artikelId) is { } a ? ZalogaInfo(skladisceId, a) : null, "Artikel"));
        _app.MapGet(ApiPoti.ZalogaSkladisceArtikla, (int skladisceId, int artikelId) =>
            Najden(_p.Artikli.Find(a => a.ArtikelID == artikelId) is { } a ? ZalogaInfo(skladisceId, a) : null, "Artikel"));
        _app.MapGet(ApiPoti.FifoZaloga, (int? skladisceId, int? artikelId) => Json(_p.Zaloga
            .Where(g => (skladisceId == null || g.SkladisceID == skladisceId) && (artikelId == null || g.ArtikelID == artikelId))
            .GroupBy(g => (g.SkladisceID, g.ArtikelID)).SelectMany(Fifo).ToList()));
        _app.MapGet(ApiPoti.GibanjeZaloge, (int artikelId, int? skladisceId) =>
            Json(_p.Zaloga.Where(g => g.ArtikelID == artikelId && (skladisceId == null || g.SkladisceID == skladisceId)).ToList()));

        _app.MapGet(ApiPoti.Prevzemi, (DateTime? od, DateTime? @do) => Json(_p.Prevzemi.Where(x => (od == null || x.Datum >= od) && (@do == null || x.Datum <= @do)).ToList()));
        PoId(ApiPoti.Prevzem, _p.Prevzemi, x => x.PrevzemID, "Prevzem");
        _app.MapPost(ApiPoti.Prevzemi, async (HttpRequest r) =>
        {
            var d = await Telo<CreatePrevzemDto>(r);
            var id = NoviId(_p.Prevzemi, x => x.PrevzemID);
            var prevzem = new Prevzem { PrevzemID = id, StevilkaDokumenta = $"PRV-{id}", Status = "Potrjen", SkladisceID = d.SkladisceID, Datum = DateTime.Now, Postavke = d.Postavke ?? new() };
            prevzem.Postavke.ForEach(p => Knjizi(d.SkladisceID, p.ArtikelID, p.Kolicina, "Prevzem", p.NabavnaCena));
            _p.Prevzemi.Add(prevzem);
            return Json(prevzem);
        });
        _app.MapPost(ApiPoti.StornirajPrevzem, (int id) =>
        {
            var prevzem = _p.Prevzemi.Find(x => x.PrevzemID == id);
            if (prevzem == null) return Najden(null, "Prevzem");
            if (prevzem.Status == "Storniran") return Napaka(409, "Prevzem je že storniran.");
            prevzem.Status = "Storniran";
            prevzem.Postavke.ForEach(p => Knjizi(prevzem.SkladisceID, p.ArtikelID, -p.Kolicina, "StornoPrevzema", p.NabavnaCena));
            return Json(new { prevzemID = id, status = prevzem.Status });
        });

        Seznam(ApiPoti.Inventure, () => _p.Inventure);
        PoId(ApiPoti.Inventura, _p.Inventure, x => x.InventuraID, "Inventura");
        _app.MapPost(ApiPoti.Inventure, async (HttpRequest r) =>
        {
            var d = await Telo<CreateInventuraDto>(r);
            var id = NoviId(_p.Inventure, x => x.InventuraID);
            var postavkaId = _p.Inventure.SelectMany(i => i.Postavke).Select(p => p.PostavkaID).DefaultIfEmpty().Max();
            var inventura = new Inventura
            {
                InventuraID = id, Naziv = d.Naziv ?? $"Inventura {id}", Status = "Odprta", SkladisceID = d.SkladisceID,
                Postavke = _p.Artikli.Select(a => new InventuraPostavka { PostavkaID = ++postavkaId, ArtikelID = a.ArtikelID, KolicinaKnjizna = Zaloga(d.SkladisceID, a.ArtikelID) }).ToList()
            };
            _p.Inventure.Add(inventura);
            return Json(inventura);
        });
        _app.MapPost(ApiPoti.PopisArtikla, async (int postavkaId, HttpRequest r) =>
        {
            var inventura = _p.Inventure.Find(i => i.Postavke.Exists(p => p.PostavkaID == postavkaId));
            if (inventura == null) return Najden(null, "Postavka inventure");
            if (inventura.Status != "Odprta") return Napaka(409, "Inventura je že potrjena.");
            var d = await Telo<PopisArtiklaDto>(r);
            var postavka = inventura.Postavke.First(p => p.PostavkaID == postavkaId);
            postavka.KolicinaPopisana = d.KolicinaPopisana;
            postavka.Opomba = d.Opomba ?? d.RazlogRazlike;
            return Json(new { postavkaID = postavkaId, kolicinaKnjizna = postavka.KolicinaKnjizna, kolicinaPopisana = d.KolicinaPopisana, razlika = d.KolicinaPopisana - postavka.KolicinaKnjizna });
        });
        _app.MapPost(ApiPoti.PotrdiInventuro, (int id) =>
        {
            var inventura = _p.Inventure.Find(x => x.InventuraID == id);
            if (inventura == null) return Najden(null, "Inventura");
            if (inventura.Status != "Odprta") return Napaka(409, "Inventura je že potrjena.");
            foreach (var p in inventura.Postavke.Where(p => p.KolicinaPopisana.HasValue))
            {
                var razlika = p.KolicinaPopisana!.Value - Zaloga(inventura.SkladisceID, p.ArtikelID);
                if (razlika != 0) Knjizi(inventura.SkladisceID, p.ArtikelID, razlika, "Inventura");
            }
            inventura.Status = "Potrjena";
            return Json(new { inventuraID = id, status = inventura.Status });
        });

        _app.MapGet(ApiPoti.NormativiArtikla, (int artikelId) => Json(_p.Normativi.Where(n => n.ArtikelID == artikelId).ToList()));
        _app.MapPost(ApiPoti.Normativi, async (HttpRequest r) =>
        {
            var normativ = Prepisi(await Telo<CreateNormativDto>(r), new Normativ { NormativID = NoviId(_p.Normativi, x => x.NormativID), Aktivno = true });
            var postavkaId = _p.Normativi.SelectMany(n => n.Postavke).Select(p => p.PostavkaID).DefaultIfEmpty().Max();
            normativ.Postavke.ForEach(p => p.PostavkaID = ++postavkaId);
            _p.Normativi.Add(normativ);
            return Json(normativ);
        });
        Spremeni<UpdateNormativDto, Normativ>(ApiPoti.Normativ, _p.Normativi, x => x.NormativID, "Normativ");
        Izbrisi(ApiPoti.Normativ, _p.Normativi, x => x.NormativID, "Normativ");
        _app.MapDelete(ApiPoti.NormativPostavka, (int id) =>
            _p.Normativi.Sum(n => n.Postavke.RemoveAll(p => p.PostavkaID == id)) > 0 ? Json(new { postavkaID = id }) : Najden(null, "Postavka normativa"));
        _app.MapGet(ApiPoti.NormativCena, (int id) =>
        {
            var n = _p.Normativi.Find(x => x.NormativID == id);
            if (n == null) return Najden(null, "Normativ");
            var material = n.Postavke.Sum(p => p.Kolicina * (_p.Artikli.Find(a => a.ArtikelID == p.ArtikelID)?.NabavnaCena ?? 0));
            return Json(Math.Round((material + n.StrosekDela + n.StrosekRezije) / (n.KolicinaKonca > 0 ? n.KolicinaKonca : 1), 4));
        });
    }

    private void MapirajStatistiko()
    {
        _app.MapGet(ApiPoti.Dashboard, () =>
        {
            var danes = Prodaja(DateTime.Today, DateTime.Today.AddDays(1)).ToList();
            var promet = (decimal)danes.Sum(r => r.ZnesekSkupaj);
            return Json(new DashboardDTO { DnevniPromet = promet, SteviloRacunov = danes.Count, PovprecniRacun = danes.Count > 0 ? Math.Round(promet / danes.Count, 2) : 0 });
        });
        _app.MapGet(ApiPoti.DnevnoPorocilo, (DateTime? datum) =>
        {
            var dan = (datum ?? DateTime.Today).Date;
            var racuni = Prodaja(dan, dan.AddDays(1)).ToList();
            return Json(new DnevnoPorociloDTO
            {
                Datum = dan, Promet = (decimal)racuni.Sum(r => r.ZnesekSkupaj),
                DDV = Math.Round(racuni.SelectMany(r => r.Postavke).Sum(p => p.ZnesekSkupaj - p.ZnesekSkupaj / (1 + p.StopnjaDDV / 100)), 2)
            });
        });
        _app.MapGet(ApiPoti.Promet, (DateTime? od, DateTime? @do) => Json(Prodaja(od, @do).GroupBy(r => r.DatumIzdaje!.Value.Date).OrderBy(g => g.Key)
            .Select(g => new PrometDTO { Datum = g.Key, Promet = (decimal)g.Sum(r => r.ZnesekSkupaj) }).ToList()));
        _app.MapGet(ApiPoti.TopArtikli, (DateTime? od, DateTime? @do, int? top) => Json(Prodaja(od, @do).SelectMany(r => r.Postavke)
            .GroupBy(p => p.ArtikelID).OrderByDescending(g => g.Sum(p => p.Kolicina)).Take(top ?? 20)
            .Select(g => Artikli().Find(a => a.ArtikelID == g.Key)).Where(a => a != null).ToList()));
        _app.MapGet(ApiPoti.StatistikaStrank, (DateTime? od, DateTime? @do) => Json(Prodaja(od, @do).Where(r => r.StrankaID != null).GroupBy(r => r.StrankaID!.Value)
            .Select(g => (Racuni: g, Stranka: _p.Stranke.Find(s => s.StrankaID == g.Key)))
            .Select(x => new StrankaStatistikaDTO
            {
                StrankaID = x.Racuni.Key, Ime = x.Stranka?.NazivPodjetja ?? $"{x.Stranka?.Ime} {x.Stranka?.Priimek}".Trim(),
                SteviloNakupov = x.Racuni.Count(), SkupniZnesek = (decimal)x.Racuni.Sum(r => r.ZnesekSkupaj)
            }).ToList()));
    }
}

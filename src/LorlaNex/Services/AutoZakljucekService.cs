/*
 * Creates the daily cash-register closing automatically from locally stored receipts when the
 * TihiZakljucekEnabled setting is on. StartAsync starts a timer that checks once immediately and
 * then every minute. A closing is built only when the configured time has just passed and today
 * has no closing yet. It summarises today's receipts, their VAT split, payment methods and
 * waiters, saves them locally as unsynchronised and raises OnZakljucekCreated. Errors inside the
 * timer callback are reported through OnError, and Stop, which Dispose also calls, halts the
 * timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using LorlaNex.Models.LocalCache;

namespace LorlaNex.Services;

public class AutoZakljucekService : IDisposable
{
    private readonly ILocalDbService _localDb;
    private readonly IApiService _apiService;
    private Timer? _timer;
    private bool _isRunning = false;
    /// <summary>
    /// Holds the date, without its time part, on which today's closing was created or found, so
    /// later ticks that day skip the database lookup.
    /// </summary>
    private DateTime _lastCheckDate = DateTime.MinValue;

    public event EventHandler<ZakljucekBlagajneLokalno>? OnZakljucekCreated;
    public event EventHandler<string>? OnError;

    public AutoZakljucekService(ILocalDbService localDb, IApiService apiService)
    {
        _localDb = localDb;
        _apiService = apiService;
    }

    public async Task StartAsync()
    {
        // A second call while running does nothing. bool.Parse throws if the stored setting is
        // neither True nor False, and StartAsync does not catch that.
        if (_isRunning) return;

        var enabled = bool.Parse(await _localDb.GetNastavitevAsync("TihiZakljucekEnabled", "False"));
        if (!enabled) return;

        _isRunning = true;
        // A due time of TimeSpan.Zero runs the first check at once. Ticks do not wait for earlier
        // checks to finish.
        _timer = new Timer(async _ => await CheckAndCreateZakljucekAsync(), null, TimeSpan.Zero, TimeSpan.FromMinutes(1));
    }

    public void Dispose()
    {
        Stop();
    }

    public void Stop()
    {
        _isRunning = false;
        // Clearing _isRunning first makes any callback that still starts return at once. Setting
        // the timer to null lets a later StartAsync create a new one.
        _timer?.Change(Timeout.Infinite, Timeout.Infinite);
        _timer?.Dispose();
        _timer = null;
    }

    private async Task CheckAndCreateZakljucekAsync()
    {
        if (!_isRunning) return;
        try
        {
            var enabled = bool.Parse(await _localDb.GetNastavitevAsync("TihiZakljucekEnabled", "False"));
            if (!enabled) return;

            var scheduledTimeStr = await _localDb.GetNastavitevAsync("TihiZakljucekTime", "23:00");
            if (!TimeSpan.TryParse(scheduledTimeStr, out var scheduledTime)) return;

            var now = DateTime.Now;
            var today = DateTime.Today;
            var scheduledDateTime = today.Add(scheduledTime);

            // Check if current time is within 2 minutes of scheduled time
            var timeDiff = now - scheduledDateTime;
            // Only ticks from 0 up to just under 2 minutes after the scheduled time go on. With
            // 23:00, a tick at 23:01:30 gives 1.5 and continues, while one at 23:02:00 gives 2 and
            // returns.
            if (timeDiff.TotalMinutes < 0 || timeDiff.TotalMinutes >= 2) return;

            // Check if already created today
            if (_lastCheckDate.Date == now.Date) return;

            // A closing already stored locally for today also marks the day as done, so none is
            // added.
            var existingZakljucek = await _localDb.GetZakljuckiAsync(today, today.AddDays(1));
            if (existingZakljucek?.Any() == true)
            {
                _lastCheckDate = now.Date;
                return;
            }

            await CreateZakljucekAsync();
            // CreateZakljucekAsync catches its own errors, so the day is marked here even when it
            // returned early or failed, and no second attempt is made that day.
            _lastCheckDate = now.Date;
        }
        catch (Exception ex)
        {
            OnError?.Invoke(this, ex.Message);
        }
    }

    /// <summary>
    /// Nothing is saved when there is no login record, no receipt today, or only receipts with
    /// status Stornirano.
    /// </summary>
    private async Task CreateZakljucekAsync()
    {
        try
        {
            var prijava = await _localDb.GetPrijavaAsync();
            if (prijava == null) return;

            var today = DateTime.Today;
            var racuni = await _localDb.GetPosRacuniAsync(today, today.AddDays(1));
            if (!racuni.Any()) return;

            var aktivni = racuni.Where(r => r.Status != "Stornirano").ToList();
            var storno = racuni.Where(r => r.Status == "Stornirano").ToList();

            if (!aktivni.Any()) return;

            // The first and last receipt numbers span all of today's receipts, cancelled ones
            // included, ordered by DatumIzdaje.
            var prvi = racuni.OrderBy(r => r.DatumIzdaje).First();
            var zadnji = racuni.OrderBy(r => r.DatumIzdaje).Last();

            // bruto and popust come from the totals of the non-cancelled receipts, while the VAT
            // figures below come from their line items.
            var bruto = aktivni.Sum(r => r.ZnesekSkupaj);
            var popust = aktivni.Sum(r => r.Popust);
            var postavkeVseh = new List<PosRacunPostavkaLokalno>();
            
            foreach (var r in aktivni)
            {
                var p = await _localDb.GetPosRacunPostavkeAsync(r.LocalID);
                if (p != null)
                    postavkeVseh.AddRange(p);
            }

            // Each rate's line total is split into gross / (1 + rate/100). For example, 122 at 22%
            // gives a base of 100 and VAT of 22, and 109.5 at 9.5% gives 100 and 9.5. A rate of 0
            // or below keeps the full amount as base, with VAT 0.
            var ddvRazcleni = postavkeVseh
                .GroupBy(p => p.StopnjaDDV)
                .Select(g => new
                {
                    Stopnja = g.Key,
                    Skupaj = g.Sum(x => x.ZnesekSkupaj),
                    Osnova = g.Key > 0 ? g.Sum(x => x.ZnesekSkupaj) / (1 + g.Key / 100m) : g.Sum(x => x.ZnesekSkupaj),
                    Ddv = g.Sum(x => x.ZnesekSkupaj) - (g.Key > 0 ? g.Sum(x => x.ZnesekSkupaj) / (1 + g.Key / 100m) : g.Sum(x => x.ZnesekSkupaj))
                })
                .ToList();

            // Only rates 22 and 9.5 get their own fields; any other rate enters only the totals.
            var osnova22 = ddvRazcleni.FirstOrDefault(x => x.Stopnja == 22)?.Osnova ?? 0;
            var ddv22 = ddvRazcleni.FirstOrDefault(x => x.Stopnja == 22)?.Ddv ?? 0;
            var skupaj22 = ddvRazcleni.FirstOrDefault(x => x.Stopnja == 22)?.Skupaj ?? 0;
            var osnova95 = ddvRazcleni.FirstOrDefault(x => x.Stopnja == 9.5m)?.Osnova ?? 0;
            var ddv95 = ddvRazcleni.FirstOrDefault(x => x.Stopnja == 9.5m)?.Ddv ?? 0;
            var skupaj95 = ddvRazcleni.FirstOrDefault(x => x.Stopnja == 9.5m)?.Skupaj ?? 0;
            var skupajOsnova = ddvRazcleni.Sum(x => x.Osnova);
            var skupajDDV = ddvRazcleni.Sum(x => x.Ddv);
            var skupajBruto = ddvRazcleni.Sum(x => x.Skupaj);

            var placiloVseh = new List<PosRacunPlaciloLokalno>();
            foreach (var r in aktivni)
            {
                var p = await _localDb.GetPosRacunPlacilaAsync(r.LocalID);
                if (p != null)
                    placiloVseh.AddRange(p);
            }

            // Payments are grouped by method ID and name together. A method's share is its amount
            // over bruto, and that share apportions VAT and the per-rate figures. With bruto 200,
            // skupajDDV 30 and 100 paid by card, DDV is 15, PrometNeto is 85, and a share of 0.5
            // halves Osnova22 and DDV22. When bruto is 0, the amount counts as net with no VAT.
            var nacini = placiloVseh
                .GroupBy(p => new { p.NacinPlacilaID, p.NacinPlacilaNaziv })
                .Select(g =>
                {
                    var promet = g.Sum(x => x.Znesek);
                    var razmerje = bruto > 0 ? promet / bruto : 0;
                    return new ZakljucekNaciniPlacilLokalno
                    {
                        NacinPlacilaID = g.Key.NacinPlacilaID,
                        NazivNacinaPlacila = g.Key.NacinPlacilaNaziv,
                        PrometBruto = promet,
                        PrometNeto = bruto > 0 ? promet - (promet * (skupajDDV / bruto)) : promet,
                        DDV = bruto > 0 ? promet * (skupajDDV / bruto) : 0,
                        Osnova22 = osnova22 * razmerje,
                        DDV22 = ddv22 * razmerje,
                        Osnova95 = osnova95 * razmerje,
                        DDV95 = ddv95 * razmerje,
                        SteviloTransakcij = g.Count()
                    };
                }).ToList();

            // Receipts are grouped by DelavecIme, and those with no name fall into Neznan.
            // UporabnikID comes from the group's first receipt, or 0 if it has none, and VAT is
            // apportioned as for payment methods.
            var natakarji = aktivni
                .GroupBy(r => r.DelavecIme ?? "Neznan")
                .Select(g =>
                {
                    var promet = g.Sum(r => r.ZnesekSkupaj);
                    var razmerje = bruto > 0 ? promet / bruto : 0;
                    var steviloRacunov = g.Count();
                    return new ZakljucekNatakarjiLokalno
                    {
                        UporabnikID = g.First().DelavecID ?? 0,
                        ImeNatakarja = g.Key,
                        PrometBruto = promet,
                        PrometNeto = bruto > 0 ? promet * (1 - (skupajDDV / bruto)) : promet,
                        DDV = bruto > 0 ? promet * (skupajDDV / bruto) : 0,
                        Osnova22 = osnova22 * razmerje,
                        DDV22 = ddv22 * razmerje,
                        Osnova95 = osnova95 * razmerje,
                        DDV95 = ddv95 * razmerje,
                        SteviloRacunov = steviloRacunov,
                        PovprecniRacun = steviloRacunov > 0 ? promet / steviloRacunov : 0
                    };
                }).ToList();

            var z = new ZakljucekBlagajneLokalno
            {
                ZaporednaStevilka = await _localDb.GetNextZaporednaStevilkaZakljuckaAsync(prijava.PoslovalnicaID ?? 0, prijava.BlagajnaID ?? 0),
                UporabnikID = prijava.UporabnikID,
                RacunID = prijava.RacunID,
                PoslovalnicaID = prijava.PoslovalnicaID ?? 0,
                BlagajnaID = prijava.BlagajnaID ?? 0,
                DatumZakljucka = today,
                DatumKreiranja = DateTime.Now,
                RacunOd = prvi.StevilkaRacuna,
                RacunDo = zadnji.StevilkaRacuna,
                RacunOdID = prvi.LocalID,
                RacunDoID = zadnji.LocalID,
                SkupniPrometBruto = bruto,
                SkupniPrometNeto = skupajOsnova,
                SkupniDDV = skupajDDV,
                SkupniPopust = popust,
                SteviloRacunov = aktivni.Count,
                SteviloStornacij = storno.Count,
                Status = "Zakljuceno",
                JeSinhronizirano = false,
                JeAvtomatsko = true
            };

            // The local ID returned for the header links the VAT, payment-method and waiter rows
            // saved next, so the header must be saved first.
            var zakljucekLocalId = await _localDb.SaveZakljucekAsync(z);

            await _localDb.SaveZakljucekDDVAsync(zakljucekLocalId, new ZakljucekDDVSpecLokalno
            {
                Osnova22 = osnova22,
                DDV22 = ddv22,
                Skupaj22 = skupaj22,
                Osnova95 = osnova95,
                DDV95 = ddv95,
                Skupaj95 = skupaj95,
                SkupajOsnova = skupajOsnova,
                SkupajDDV = skupajDDV,
                SkupajBruto = skupajBruto
            });

            await _localDb.SaveZakljucekNacinePlacilAsync(zakljucekLocalId, nacini);
            await _localDb.SaveZakljucekNatakarjeAsync(zakljucekLocalId, natakarji);

            OnZakljucekCreated?.Invoke(this, z);
        }
        catch (Exception ex)
        {
            OnError?.Invoke(this, ex.Message);
        }
    }
}

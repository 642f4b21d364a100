/*
 * Moves data between the local database and the central server through the API service. Three
 * upload methods read pending local orders, POS receipts and cash closings, send them one at a
 * time, store the server result on success and collect per-row error texts instead of stopping,
 * then each writes one sync log entry. SyncAllAsync checks the connection, runs those uploads in
 * that order, downloads code lists into local cache tables (some switched by settings) and imports
 * server receipts not yet held locally. The FURS method stores fiscal settings, raises the invoice
 * counter and confirms receipts still waiting for an EOR. Only the order upload is guarded against
 * running twice at once.
 */
using LorlaNex.Models.LocalCache;

namespace LorlaNex.Services;

/// <summary>
/// Sinhronizacija s centralnim strežnikom: prenos šifrantov v lokalno bazo,
/// pošiljanje pending naročil, računov in zaključkov ter FURS (Slovenija).
/// </summary>
public class SyncService : ISyncService
{
    private readonly IApiService _apiService;
    private readonly ILocalDbService _localDb;
    /// <summary>
    /// 0 while idle and 1 while SyncNarocilaAsync runs; it is an int so Interlocked can switch it
    /// atomically.
    /// </summary>
    private int _narocilaSyncRunning;

    public SyncService(IApiService apiService, ILocalDbService localDb)
    {
        _apiService = apiService;
        _localDb = localDb;
    }

    /// <summary>
    /// Volatile.Read lets a caller on another thread see the latest flag value without a lock.
    /// </summary>
    public bool IsNarocilaSyncRunning => Volatile.Read(ref _narocilaSyncRunning) == 1;

    // ==================== NAROČILA ====================

    public async Task<SyncResult> SyncNarocilaAsync()
    {
        // Atomically changes the flag from 0 to 1; if it was already 1 another order upload is in
        // progress, and this call returns success with a message instead of sending the same
        // pending orders twice. The return sits before the try, so the finally below does not
        // clear the running call's flag.
        if (Interlocked.CompareExchange(ref _narocilaSyncRunning, 1, 0) != 0)
            return new SyncResult { Success = true, Message = "Sinhronizacija naročil že poteka." };

        try
        {
            // Errors are collected per order so one rejected order does not stop the rest; poslano
            // counts only orders that reached the final sync update.
            var napake = new List<string>();
            var poslano = 0;
            // Each pending order is sent with its items, read by the order's local ID.
            foreach (var narocilo in await _localDb.GetPendingNarocilaAsync())
            {
                var postavke = await _localDb.GetNarociloPostavkeAsync(narocilo.LocalID);
                // The local fields map into the create DTO: MizaOznaka becomes OznakaMize,
                // DelavecID becomes NatakarID and the item's Skupaj becomes ZnesekSkupaj; a null
                // item note is sent as an empty string.
                var dto = new CreateNarociloDto
                {
                    PoslovalnicaID = narocilo.PoslovalnicaID,
                    BlagajnaID = narocilo.BlagajnaID,
                    StevilkaNarocila = narocilo.StevilkaNarocila,
                    TipNarocila = narocilo.TipNarocila,
                    OznakaMize = narocilo.MizaOznaka,
                    Gost = narocilo.Gost,
                    Opomba = narocilo.Opomba,
                    OpombaKuhinja = narocilo.OpombaKuhinja,
                    NatakarID = narocilo.DelavecID,
                    Postavke = postavke.Select(p => new CreateNarociloPostavkaDto
                    {
                        ArtikelID = p.ArtikelID,
                        Kolicina = p.Kolicina,
                        Cena = p.Cena,
                        Popust = p.Popust,
                        StopnjaDDV = p.StopnjaDDV,
                        ZnesekSkupaj = p.Skupaj,
                        JePredjed = p.JePredjed,
                        Opomba = p.Opomba ?? ""
                    }).ToList()
                };

                // An order that already carries a server ID is updated, otherwise a new one is
                // created; a null NarociloID compares as not greater than 0, so null and 0 both
                // take the create path.
                var odgovor = narocilo.NarociloID > 0
                    ? await _apiService.UpdateNarociloAsync(narocilo.NarociloID.Value, dto)
                    : await _apiService.CreateNarociloAsync(dto);
                // A failed call or a response without data skips the order without marking it
                // synced, so it is sent again on a later run.
                if (!odgovor.Success || odgovor.Data == null)
                {
                    napake.Add($"{narocilo.StevilkaNarocila}: {odgovor.ErrorMessage}");
                    continue;
                }

                // Prefers the ID returned by the server and falls back to the order's known ID,
                // then 0. Example: updating order 57 with a response NarociloID of 0 keeps 57.
                var narociloId = odgovor.Data.NarociloID > 0 ? odgovor.Data.NarociloID : narocilo.NarociloID ?? 0;
                // The status goes in a separate call, only when the local order has one and it
                // differs, ignoring case, from the status the server returned. Example: local
                // "Zaprto" against server "Odprto" triggers the call; "zaprto" against "Zaprto"
                // does not.
                if (!string.IsNullOrWhiteSpace(narocilo.Status)
                    && !string.Equals(odgovor.Data.Status, narocilo.Status, StringComparison.OrdinalIgnoreCase))
                {
                    var status = await _apiService.UpdateNarociloStatusAsync(narociloId, narocilo.Status);
                    if (!status.Success)
                    {
                        // When the status call fails, the server ID is saved on the local row so a
                        // later run takes the update path for this order rather than creating it
                        // again; the order is not marked synced here.
                        narocilo.NarociloID = narociloId;
                        await _localDb.SaveNarociloAsync(narocilo);
                        napake.Add($"{narocilo.StevilkaNarocila}: {status.ErrorMessage}");
                        continue;
                    }
                }

                // Marks the order synced with its server ID and the server's order number, or the
                // local number when the server returned a blank one.
                await _localDb.UpdateNarociloSyncAsync(narocilo.LocalID, narociloId,
                    string.IsNullOrWhiteSpace(odgovor.Data.StevilkaNarocila) ? narocilo.StevilkaNarocila : odgovor.Data.StevilkaNarocila);
                poslano++;
            }

            // One log entry per run: the number of orders sent, success only when no order failed,
            // and the joined error texts otherwise.
            await _localDb.LogSyncAsync("Narocila", poslano, napake.Count == 0, napake.Count == 0 ? null : string.Join("; ", napake));
            // Example: 3 pending orders with one rejected gives "Poslanih naročil: 2", Success
            // false and the rejected order's number and error in ErrorMessage.
            return Rezultat($"Poslanih naročil: {poslano}", napake);
        }
        catch (Exception ex)
        {
            // An exception ends the whole run; orders already marked stay marked and those not yet
            // reached are left untouched for the next call.
            return new SyncResult { Success = false, ErrorMessage = ex.Message };
        }
        finally
        {
            // Runs on every exit from the try, exceptions included, so the next SyncNarocilaAsync
            // call can take the flag again.
            Volatile.Write(ref _narocilaSyncRunning, 0);
        }
    }

    // ==================== POS RAČUNI ====================

    public async Task<SyncResult> SyncPosRacuniAsync()
    {
        try
        {
            // Same per-row pattern as the order upload: each receipt's failure is recorded and the
            // loop moves on.
            var napake = new List<string>();
            var poslano = 0;
            foreach (var racun in await _localDb.GetPendingPosRacuniAsync())
            {
                // A receipt that already has a server ID only has its status sent; its items and
                // payments are not sent again. On success the sync row is written with the same
                // server ID and the local receipt number.
                if (racun.PosRacunID > 0)
                {
                    var status = await _apiService.UpdatePosRacunStatusAsync(racun.PosRacunID.Value, racun.Status);
                    if (status.Success)
                    {
                        await _localDb.UpdatePosRacunSyncAsync(racun.LocalID, racun.PosRacunID.Value, racun.StevilkaRacuna);
                        poslano++;
                    }
                    else napake.Add($"{racun.StevilkaRacuna}: {status.ErrorMessage}");
                    // Receipts with a server ID never reach the create call below, whether the
                    // status call succeeded or failed; a failed one is not marked synced here.
                    continue;
                }

                // New receipts are sent with their items and payments read by local ID, so both
                // tables must be filled before the receipt becomes pending.
                var postavke = await _localDb.GetPosRacunPostavkeAsync(racun.LocalID);
                var placila = await _localDb.GetPosRacunPlacilaAsync(racun.LocalID);
                // The fiscal fields (ZOI, EOR, QR content, FURS status, error and environment) are
                // sent as stored, with nulls turned into empty strings; item names come from
                // ArtikelNaziv and the VAT rate from StopnjaDDV.
                var odgovor = await _apiService.CreatePosRacunAsync(new CreatePosRacunDto
                {
                    StevilkaRacuna = racun.StevilkaRacuna,
                    PoslovalnicaID = racun.PoslovalnicaID,
                    BlagajnaID = racun.BlagajnaID,
                    DatumIzdaje = racun.DatumIzdaje,
                    ZnesekSkupaj = racun.ZnesekSkupaj,
                    Popust = racun.Popust,
                    PlaciloZnesek = racun.PlaciloZnesek,
                    Status = racun.Status,
                    StrankaID = racun.StrankaID,
                    MizaID = racun.MizaID,
                    DelavecID = racun.DelavecID,
                    Opomba = racun.Opomba ?? "",
                    JeFiskaliziran = racun.JeFiskaliziran,
                    ZOI = racun.ZOI ?? "",
                    EOR = racun.EOR ?? "",
                    QRVsebina = racun.QRVsebina ?? "",
                    FursStatus = racun.FursStatus ?? "",
                    FursNapaka = racun.FursNapaka ?? "",
                    FursOkolje = racun.FursOkolje ?? "",
                    FursNaknadno = racun.FursNaknadno,
                    Postavke = postavke.Select(p => new PosRacunPostavkaDto
                    {
                        ArtikelID = p.ArtikelID,
                        Naziv = p.ArtikelNaziv,
                        Kolicina = p.Kolicina,
                        Cena = p.Cena,
                        DDV = p.StopnjaDDV,
                        Popust = p.Popust,
                        ZnesekSkupaj = p.ZnesekSkupaj,
                        Opomba = p.Opomba ?? ""
                    }).ToList(),
                    Placila = placila.Select(p => new PosRacunPlaciloDto
                    {
                        NacinPlacilaID = p.NacinPlacilaID,
                        Znesek = p.Znesek,
                        ReferencnaStevilka = p.ReferencnaStevilka ?? ""
                    }).ToList()
                });

                // A failed create or a response with no data leaves the receipt unmarked so a
                // later run sends it again.
                if (!odgovor.Success || odgovor.Data == null)
                {
                    napake.Add($"{racun.StevilkaRacuna}: {odgovor.ErrorMessage}");
                    continue;
                }

                // Stores the new server ID; the server's receipt number replaces the local one
                // unless it is blank.
                await _localDb.UpdatePosRacunSyncAsync(racun.LocalID, odgovor.Data.PosRacunID,
                    string.IsNullOrWhiteSpace(odgovor.Data.StevilkaRacuna) ? racun.StevilkaRacuna : odgovor.Data.StevilkaRacuna);
                poslano++;
            }

            // One log entry for the whole receipt upload, built the same way as for orders.
            await _localDb.LogSyncAsync("PosRacuni", poslano, napake.Count == 0, napake.Count == 0 ? null : string.Join("; ", napake));
            return Rezultat($"Poslanih računov: {poslano}", napake);
        }
        catch (Exception ex)
        {
            // An exception stops the loop; receipts already marked keep their server IDs.
            return new SyncResult { Success = false, ErrorMessage = ex.Message };
        }
    }

    // ==================== ZAKLJUČKI BLAGAJNE ====================

    public async Task<SyncResult> SyncZakljuckiAsync()
    {
        try
        {
            // Failures are keyed as "Z" plus the closing's sequence number, since closings have no
            // document number.
            var napake = new List<string>();
            var poslano = 0;
            // Each pending closing is sent together with its VAT summary, per-payment-method
            // totals and per-waiter totals, all read by the closing's local ID.
            foreach (var z in await _localDb.GetPendingZakljuckiAsync())
            {
                var ddv = await _localDb.GetZakljucekDDVAsync(z.LocalID);
                var nacini = await _localDb.GetZakljucekNacinePlacilAsync(z.LocalID);
                var natakarji = await _localDb.GetZakljucekNatakarjeAsync(z.LocalID);
                // The local ID goes out as ZakljucekID, and a missing VAT summary is sent as null
                // rather than an empty object; the ID the server assigns is not stored back.
                var odgovor = await _apiService.CreateZakljucekAsync(new CreateZakljucekDto
                {
                    RacunID = z.RacunID,
                    PoslovalnicaID = z.PoslovalnicaID,
                    BlagajnaID = z.BlagajnaID,
                    UporabnikID = z.UporabnikID,
                    ZakljucekID = z.LocalID,
                    ZaporednaStevilka = z.ZaporednaStevilka,
                    DatumZakljucka = z.DatumZakljucka,
                    RacunOd = z.RacunOd,
                    RacunDo = z.RacunDo,
                    RacunOdID = z.RacunOdID,
                    RacunDoID = z.RacunDoID,
                    SkupniPrometBruto = z.SkupniPrometBruto,
                    SkupniPrometNeto = z.SkupniPrometNeto,
                    SkupniDDV = z.SkupniDDV,
                    SkupniPopust = z.SkupniPopust,
                    ZacetnoStanjeGotovine = z.ZacetnoStanjeGotovine,
                    KoncnoStanjeGotovine = z.KoncnoStanjeGotovine,
                    SteviloRacunov = z.SteviloRacunov,
                    SteviloStornacij = z.SteviloStornacij,
                    Status = z.Status,
                    Opomba = z.Opomba,
                    DdvSpecifikacija = ddv == null ? null : new ZakljucekDDVSpecDto
                    {
                        Osnova22 = ddv.Osnova22,
                        DDV22 = ddv.DDV22,
                        Skupaj22 = ddv.Skupaj22,
                        Osnova95 = ddv.Osnova95,
                        DDV95 = ddv.DDV95,
                        Skupaj95 = ddv.Skupaj95,
                        SkupajOsnova = ddv.SkupajOsnova,
                        SkupajDDV = ddv.SkupajDDV,
                        SkupajBruto = ddv.SkupajBruto
                    },
                    NaciniPlacil = nacini.Select(n => new ZakljucekNaciniPlacilDto
                    {
                        NacinPlacilaID = n.NacinPlacilaID,
                        NazivNacinaPlacila = n.NazivNacinaPlacila,
                        PrometBruto = n.PrometBruto,
                        PrometNeto = n.PrometNeto,
                        DDV = n.DDV,
                        Osnova22 = n.Osnova22,
                        DDV22 = n.DDV22,
                        Osnova95 = n.Osnova95,
                        DDV95 = n.DDV95,
                        SteviloTransakcij = n.SteviloTransakcij
                    }).ToList(),
                    Natakarji = natakarji.Select(n => new ZakljucekNatakarjiDto
                    {
                        UporabnikID = n.UporabnikID,
                        ImeNatakarja = n.ImeNatakarja,
                        PrometBruto = n.PrometBruto,
                        PrometNeto = n.PrometNeto,
                        DDV = n.DDV,
                        Osnova22 = n.Osnova22,
                        DDV22 = n.DDV22,
                        Osnova95 = n.Osnova95,
                        DDV95 = n.DDV95,
                        SteviloRacunov = n.SteviloRacunov,
                        PovprecniRacun = n.PovprecniRacun
                    }).ToList()
                });

                // Only Success is checked here; unlike orders and receipts, no response data is
                // needed afterwards.
                if (!odgovor.Success)
                {
                    napake.Add($"Z{z.ZaporednaStevilka}: {odgovor.ErrorMessage}");
                    continue;
                }

                // The closing is flagged and the whole row saved again, so any other field changed
                // on the object is written as well.
                z.JeSinhronizirano = true;
                await _localDb.SaveZakljucekAsync(z);
                poslano++;
            }

            // Logged under "Zakljucki" with the count of closings sent and the joined errors.
            await _localDb.LogSyncAsync("Zakljucki", poslano, napake.Count == 0, napake.Count == 0 ? null : string.Join("; ", napake));
            return Rezultat($"Poslanih zaključkov: {poslano}", napake);
        }
        catch (Exception ex)
        {
            // An exception ends the run; closings already flagged stay flagged.
            return new SyncResult { Success = false, ErrorMessage = ex.Message };
        }
    }

    // ==================== FURS SLOVENIJA ====================

    public async Task<SyncResult> SyncFiskalizacijaSlovenijaAsync(int? poslovalnicaId = null, int? blagajnaId = null)
    {
        try
        {
            // Fetches settings, devices and business premises, filtered by the optional branch and
            // register; a failed call or null data ends the method with an error before anything
            // is stored locally or any receipt is confirmed.
            var odgovor = await _apiService.SyncFiskalizacijaSlovenijaAsync(poslovalnicaId, blagajnaId);
            if (!odgovor.Success || odgovor.Data == null)
                return new SyncResult { Success = false, ErrorMessage = odgovor.ErrorMessage ?? "FURS nastavitve niso dosegljive." };

            // Missing settings fall back to a new DTO, so the values written below are that DTO's
            // defaults.
            var s = odgovor.Data.Settings ?? new FursSlovenijaSettingsDTO();
            // Takes the first device matching both filters, where a null filter matches anything;
            // premises are matched on the branch only.
            var naprava = odgovor.Data.Devices?.FirstOrDefault(d =>
                (poslovalnicaId == null || d.PoslovalnicaID == poslovalnicaId) && (blagajnaId == null || d.BlagajnaID == blagajnaId));
            var prostor = odgovor.Data.Premises?.FirstOrDefault(p => poslovalnicaId == null || p.PoslovalnicaID == poslovalnicaId);

            // Each value is stored as text under its own key with a description: booleans through
            // ToString, so "True" or "False", nulls as empty strings, and the environment defaults
            // to "Test".
            await _localDb.SaveNastavitevAsync("FursSlovenijaAktivno", s.Aktivno.ToString(), "FURS Slovenija aktivno");
            await _localDb.SaveNastavitevAsync("FursSlovenijaOkolje", s.Okolje ?? "Test", "FURS okolje Slovenija");
            await _localDb.SaveNastavitevAsync("FursSlovenijaDavcna", s.DavcnaStevilka ?? "", "FURS davčna številka");
            await _localDb.SaveNastavitevAsync("FursSlovenijaNacinStevilcenja", s.NacinStevilcenja ?? "", "FURS način številčenja");
            // The premises label prefers the device's label, then the premises' label, then the
            // branch ID as text, else empty. Example: no device, premises "PP1" gives "PP1";
            // neither found with branch 3 gives "3".
            await _localDb.SaveNastavitevAsync("FursSlovenijaPoslovniProstor",
                naprava?.PoslovniProstorOznaka ?? prostor?.Oznaka ?? poslovalnicaId?.ToString() ?? "", "FURS poslovni prostor");
            // The device label falls back to the register ID as text, else empty.
            await _localDb.SaveNastavitevAsync("FursSlovenijaNaprava",
                naprava?.ElektronskaNapravaOznaka ?? blagajnaId?.ToString() ?? "", "FURS elektronska naprava");
            // The certificate file is kept as base64 text together with its thumbprint and
            // subject.
            await _localDb.SaveNastavitevAsync("FursSlovenijaCertifikatP12Base64", s.CertifikatP12Base64 ?? "", "FURS certifikat (.p12)");
            await _localDb.SaveNastavitevAsync("FursSlovenijaCertifikatThumbprint", s.CertifikatThumbprint ?? "", "FURS certifikat thumbprint");
            await _localDb.SaveNastavitevAsync("FursSlovenijaCertifikatSubject", s.CertifikatSubject ?? "", "FURS certifikat subject");
            // Validity dates use the round-trip "o" format, so they can be parsed back to the same
            // value; a missing date is stored as an empty string.
            await _localDb.SaveNastavitevAsync("FursSlovenijaCertifikatVeljaOd", s.CertifikatVeljaOd?.ToString("o") ?? "", "FURS certifikat velja od");
            await _localDb.SaveNastavitevAsync("FursSlovenijaCertifikatVeljaDo", s.CertifikatVeljaDo?.ToString("o") ?? "", "FURS certifikat velja do");
            await _localDb.SaveNastavitevAsync("FursSlovenijaNaknadnoPotrjevanje", s.NaknadnoPotrjevanje.ToString(), "FURS naknadno potrjevanje");

            // Številčenje računov po poslovalnici/blagajni: nadaljuje zadnjo številko strežnika,
            // a nikoli pod zadnjo lokalno izdano (računi, ki še niso na strežniku)
            if (poslovalnicaId.HasValue && blagajnaId.HasValue)
            {
                // Numbering is fetched and stored per calendar year, taken from the local clock.
                var leto = DateTime.Now.Year;
                var stevilcenje = await _apiService.GetStevilcenjeNastavitveAsync(poslovalnicaId, blagajnaId, leto);
                // Among active numbering rows for this branch that name either this register or no
                // register, OrderByDescending on HasValue puts register-specific rows first.
                // Example: rows (branch 2, register null) and (branch 2, register 5) with register
                // 5 choose the second.
                var nastavitev = stevilcenje.Data?
                    .Where(x => x.Aktivno && x.PoslovalnicaID == poslovalnicaId.Value && (x.BlagajnaID == null || x.BlagajnaID == blagajnaId.Value))
                    .OrderByDescending(x => x.BlagajnaID.HasValue)
                    .FirstOrDefault();
                // When the call fails or no row matches, the local counter is not changed.
                if (stevilcenje.Success && nastavitev != null)
                {
                    // Scans this year's local receipts for the branch and register and reads the
                    // part after the last '-' of each receipt number; parts that do not parse
                    // count as 0 and no receipts give 0. Example: "P1-B2-118" yields 118.
                    var lokalna = (await _localDb.GetPosRacuniAsync(new DateTime(leto, 1, 1), new DateTime(leto + 1, 1, 1)))
                        .Where(r => r.PoslovalnicaID == poslovalnicaId.Value && r.BlagajnaID == blagajnaId.Value)
                        .Select(r => int.TryParse(r.StevilkaRacuna?.Split('-').Last(), out var n) ? n : 0)
                        .DefaultIfEmpty(0).Max();
                    // The counter becomes the larger of the server's current number and the
                    // highest local one, so it does not fall below numbers already issued locally.
                    // Example: server 115 and local 118 give 118.
                    await _localDb.NastaviStevilcenjeRacunaAsync(poslovalnicaId.Value, blagajnaId.Value, leto,
                        Math.Max(nastavitev.TrenutnaStevilka, lokalna));
                }
            }

            // Confirmation runs whether or not the numbering step ran, over every waiting receipt
            // found by PotrdiCakajoceRacuneAsync.
            var (potrjeni, napake) = await PotrdiCakajoceRacuneAsync();
            await _localDb.LogSyncAsync("FursSlovenija", potrjeni, napake.Count == 0, napake.Count == 0 ? null : string.Join("; ", napake));

            var sporocilo = $"FURS nastavitve prenesene. Potrjenih računov: {potrjeni}.";
            if (napake.Count > 0)
                sporocilo += $" Nepotrjenih: {napake.Count} ({string.Join("; ", napake)})";
            // Reports success even when some receipts stay unconfirmed; their count and errors
            // appear only in the message.
            return new SyncResult { Success = true, Message = sporocilo };
        }
        catch (Exception ex)
        {
            // An exception after some settings were written leaves those values saved.
            return new SyncResult { Success = false, ErrorMessage = ex.Message };
        }
    }

    /// <summary>
    /// Računi, izdani brez EOR (FursStatus CakaNaFurs / naknadno), se potrdijo preko API-ja na FURS.
    /// </summary>
    private async Task<(int Potrjeni, List<string> Napake)> PotrdiCakajoceRacuneAsync()
    {
        var potrjeni = 0;
        var napake = new List<string>();
        // A receipt waits when it has no EOR and is either in status "CakaNaFurs" or flagged for
        // later (naknadno) confirmation; GetPosRacuniAsync is called here without a date range.
        var cakajoci = (await _localDb.GetPosRacuniAsync())
            .Where(r => string.IsNullOrWhiteSpace(r.EOR) && (r.FursStatus == "CakaNaFurs" || r.FursNaknadno))
            .ToList();

        foreach (var racun in cakajoci)
        {
            var postavke = await _localDb.GetPosRacunPostavkeAsync(racun.LocalID);
            // Sends the receipt header and its items; payments are not part of this request.
            var odgovor = await _apiService.PotrdiRacunSlovenijaAsync(new FursPotrdiRacunRequest
            {
                StevilkaRacuna = racun.StevilkaRacuna,
                PoslovalnicaID = racun.PoslovalnicaID,
                BlagajnaID = racun.BlagajnaID,
                DelavecID = racun.DelavecID,
                DatumIzdaje = racun.DatumIzdaje,
                ZnesekSkupaj = racun.ZnesekSkupaj,
                PlaciloZnesek = racun.PlaciloZnesek,
                Postavke = postavke.Select(p => new FursRacunPostavkaDto
                {
                    ArtikelID = p.ArtikelID,
                    Kolicina = p.Kolicina,
                    Cena = p.Cena,
                    DDV = p.StopnjaDDV,
                    Popust = p.Popust,
                    ZnesekSkupaj = p.ZnesekSkupaj
                }).ToList()
            });

            var furs = odgovor.Data;
            // Counts as confirmed only when the API call succeeded, the FURS result reports
            // success and the EOR is not blank.
            if (odgovor.Success && furs?.Success == true && !string.IsNullOrWhiteSpace(furs.EOR))
            {
                racun.EOR = furs.EOR;
                racun.JeFiskaliziran = true;
                // ZOI and QR content already on the receipt are kept; only blank ones are filled
                // from the response.
                if (string.IsNullOrWhiteSpace(racun.ZOI)) racun.ZOI = furs.ZOI;
                if (string.IsNullOrWhiteSpace(racun.QRVsebina)) racun.QRVsebina = furs.QRVsebina;
                // A blank status from FURS becomes "Potrjeno", the error is cleared and the
                // environment keeps its old value when the response has none.
                racun.FursStatus = string.IsNullOrWhiteSpace(furs.FursStatus) ? "Potrjeno" : furs.FursStatus;
                racun.FursNapaka = "";
                racun.FursOkolje = furs.FursOkolje ?? racun.FursOkolje;
                potrjeni++;
            }
            else
            {
                // The FURS error text wins over the API error message; with EOR still blank and
                // the status unchanged, the receipt matches the waiting filter again on the next
                // run.
                racun.FursNapaka = furs?.FursNapaka ?? odgovor.ErrorMessage;
                napake.Add($"{racun.StevilkaRacuna}: {racun.FursNapaka}");
            }

            // Both confirmed and failed receipts are saved with a new change time, so the stored
            // error text is kept as well.
            racun.DatumSpremembe = DateTime.Now;
            await _localDb.SavePosRacunAsync(racun);
        }

        return (potrjeni, napake);
    }

    // ==================== VSE ====================

    public async Task<SyncResult> SyncAllAsync(int racunId, int poslovalnicaId)
    {
        // Created before the try so counts gathered before an exception are still returned with
        // the error text.
        var result = new SyncResult();
        try
        {
            // When the connection check fails, nothing is uploaded or downloaded.
            if (!await _apiService.CheckConnectionAsync())
                return new SyncResult { Success = false, ErrorMessage = "Strežnik ni dosegljiv." };

            var napake = new List<string>();
            // Uploads run first and in this order: orders, receipts, closings; a failing step adds
            // its error but the downloads still run. An order upload skipped because one is
            // already running counts as success.
            foreach (var poslji in new Func<Task<SyncResult>>[] { SyncNarocilaAsync, SyncPosRacuniAsync, SyncZakljuckiAsync })
            {
                var r = await poslji();
                // Falls back to Message when a failed step left ErrorMessage null.
                if (!r.Success) napake.Add(r.ErrorMessage ?? r.Message);
            }

            // One timestamp is shared by every cache row written in this run.
            var zdaj = DateTime.Now;

            // Article-to-production-place links are downloaded first because the article mapping
            // below uses them to pick each article's place.
            var artikelMesta = await PrenesiAsync("ArtikelProizvodnaMesta", _apiService.GetArtikelProizvodnaMestaAsync(racunId), napake);
            if (artikelMesta != null)
            {
                await _localDb.SaveArtikelProizvodnaMestaAsync(artikelMesta.Select(a => new ArtikelProizvodnoMestoCache
                {
                    PovezavaID = a.PovezavaID,
                    ArtikelID = a.ArtikelID,
                    ProizvodnoMestoID = a.ProizvodnoMestoID,
                    JePrivzeto = a.JePrivzeto,
                    VrstniRed = a.VrstniRed,
                    DatumSinhronizacije = zdaj
                }).ToList());
            }

            // The ternary only starts the API call when the "SyncArtikli" setting is not "False";
            // when it is off, ArtikliCount stays 0 and no error is added.
            var artikli = await VklopljenoAsync("SyncArtikli") ? await PrenesiAsync("Artikli", _apiService.GetArtikliAsync(), napake) : null;
            if (artikli != null)
            {
                // Each article's production place is its default link first, then the lowest
                // VrstniRed; with no link, or when links failed to download, it is 0. Example:
                // links (place 4, not default, order 1) and (place 7, default, order 2) give 7.
                await _localDb.SaveArtikliAsync(artikli.Select(a => new ArtikelCache
                {
                    ArtikelID = a.ArtikelID,
                    RacunID = racunId,
                    PoslovalnicaID = poslovalnicaId,
                    Sifra = a.Sifra,
                    EAN = a.EAN,
                    Naziv = a.Naziv,
                    Opis = a.Opis,
                    SkupinaProdajnaID = a.SkupinaProdajnaID,
                    ProdajnaCena = a.ProdajnaCena,
                    StopnjaDDV = a.StopnjaDDV,
                    Aktivno = a.Aktivno,
                    TipArtikla = a.TipArtikla,
                    KolicinaNaZalogi = a.KolicinaNaZalogi,
                    ProizvodnoMestoID = artikelMesta?
                        .Where(m => m.ArtikelID == a.ArtikelID)
                        .OrderByDescending(m => m.JePrivzeto).ThenBy(m => m.VrstniRed)
                        .Select(m => m.ProizvodnoMestoID).FirstOrDefault() ?? 0,
                    Slika = a.Slika,
                    DatumSinhronizacije = zdaj
                }).ToList());
                result.ArtikliCount = artikli.Count;
            }

            // Categories always download, whatever the settings say.
            var kategorije = await PrenesiAsync("Kategorije", _apiService.GetSkupineProdajneAsync(), napake);
            if (kategorije != null)
            {
                // VrstniRed is the category's position in the server list, starting at 0, so the
                // local order follows the server's order.
                await _localDb.SaveKategorijeAsync(kategorije.Select((k, i) => new SkupinaArtiklovProdajnaCache
                {
                    SkupinaProdajnaID = k.SkupinaID,
                    Sifra = k.Sifra ?? "",
                    Naziv = k.Naziv ?? "",
                    ParentID = k.ParentID,
                    Aktivno = k.Aktivno,
                    VrstniRed = i,
                    DatumSinhronizacije = zdaj
                }).ToList());
                result.KategorijeCount = kategorije.Count;
            }

            // Price lists follow the "SyncCeniki" setting; a missing validity start is stored as
            // DateTime.MinValue.
            var ceniki = await VklopljenoAsync("SyncCeniki") ? await PrenesiAsync("Ceniki", _apiService.GetCenikiAsync(), napake) : null;
            if (ceniki != null)
            {
                await _localDb.SaveCenikiAsync(ceniki.Select(c => new CenikCache
                {
                    CenikID = c.CenikID,
                    ArtikelID = c.ArtikelID,
                    PoslovalnicaID = c.PoslovalnicaID,
                    CenovnaSkupinaID = c.CenovnaSkupinaID,
                    StrankaID = c.StrankaID,
                    Cena = c.Cena,
                    VeljavnostOd = c.VeljavnostOd ?? DateTime.MinValue,
                    VeljavnostDo = c.VeljavnostDo,
                    Aktivno = c.Aktivno,
                    DatumSinhronizacije = zdaj
                }).ToList());
                result.CenikiCount = ceniki.Count;
            }

            // Happy hours are saved together with their article and register link rows, flattened
            // from each entry's ID lists; a null list adds no rows, and no count is put in the
            // result.
            var happyHours = await PrenesiAsync("HappyHour", _apiService.GetHappyHoursAsync(), napake);
            if (happyHours != null)
            {
                await _localDb.SaveHappyHourAsync(
                    happyHours.Select(h => new HappyHourCache
                    {
                        HappyHourID = h.HappyHourID,
                        Naziv = h.Naziv ?? "",
                        DanVTednu = h.DanVTednu,
                        UraOd = h.UraOd,
                        UraDo = h.UraDo,
                        TipPopusta = h.TipPopusta ?? "",
                        VrednostPopusta = h.VrednostPopusta,
                        ZaVseArtikle = h.ZaVseArtikle,
                        ZaVseBlagajne = h.ZaVseBlagajne,
                        Aktivno = h.Aktivno,
                        DatumSinhronizacije = zdaj
                    }).ToList(),
                    happyHours.SelectMany(h => (h.ArtikliIDs ?? new List<int>())
                        .Select(id => new HappyHourArtikelCache { HappyHourID = h.HappyHourID, ArtikelID = id })).ToList(),
                    happyHours.SelectMany(h => (h.BlagajneIDs ?? new List<int>())
                        .Select(id => new HappyHourBlagajnaCache { HappyHourID = h.HappyHourID, BlagajnaID = id })).ToList());
            }

            // A payment method without VrstniRed is stored with 0.
            var nacini = await PrenesiAsync("NaciniPlacil", _apiService.GetNaciniPlacilAsync(), napake);
            if (nacini != null)
            {
                await _localDb.SaveNaciniPlacilAsync(nacini.Select(n => new NacinPlacilaCache
                {
                    NacinPlacilaID = n.NacinPlacilaID,
                    Sifra = n.Sifra ?? "",
                    Naziv = n.Naziv ?? "",
                    JeGotovina = n.JeGotovina,
                    JeKartica = n.JeKartica,
                    ZahtevaReferenco = n.ZahtevaReferenco,
                    Aktivno = n.Aktivno,
                    VrstniRed = n.VrstniRed ?? 0
                }).ToList());
                result.NaciniPlacilCount = nacini.Count;
            }

            // Customers follow the "SyncStranke" setting and are tagged with the given account ID.
            var stranke = await VklopljenoAsync("SyncStranke") ? await PrenesiAsync("Stranke", _apiService.GetStrankeAsync(), napake) : null;
            if (stranke != null)
            {
                await _localDb.SaveStrankeAsync(stranke.Select(s => new StrankaCache
                {
                    StrankaID = s.StrankaID,
                    RacunID = racunId,
                    SifraStranke = s.SifraStranke,
                    Ime = s.Ime,
                    Priimek = s.Priimek,
                    NazivPodjetja = s.NazivPodjetja,
                    Telefon = s.Telefon,
                    Email = s.Email,
                    PrivzetiPopust = s.PrivzetiPopust,
                    CenovnaSkupinaID = s.CenovnaSkupinaID,
                    DatumSinhronizacije = zdaj
                }).ToList());
                result.StrankeCount = stranke.Count;
            }

            // Workers are tagged with the given account and branch and always stored as active,
            // whatever the server sends.
            var delavci = await PrenesiAsync("Delavci", _apiService.GetDelavciAsync(), napake);
            if (delavci != null)
            {
                await _localDb.SaveDelavciAsync(delavci.Select(d => new DelavecCache
                {
                    DelavecID = d.DelavecID,
                    RacunID = racunId,
                    PoslovalnicaID = poslovalnicaId,
                    Ime = d.Ime,
                    Priimek = d.Priimek,
                    Vloga = d.Vloga,
                    PIN = d.PIN,
                    Aktivno = true,
                    DatumSinhronizacije = zdaj
                }).ToList());
                result.DelavciCount = delavci.Count;
            }

            // Production places are also always stored as active.
            var mesta = await PrenesiAsync("ProizvodnaMesta", _apiService.GetProizvodnaMestaAsync(), napake);
            if (mesta != null)
            {
                await _localDb.SaveProizvodnaMestaAsync(mesta.Select(m => new ProizvodnoMestoCache
                {
                    ProizvodnoMestoID = m.ProizvodnoMestoID,
                    Sifra = m.Sifra ?? "",
                    Naziv = m.Naziv ?? "",
                    TipMesta = m.TipMesta ?? "",
                    JeAktivno = true,
                    DatumSinhronizacije = zdaj
                }).ToList());
                result.ProizvodnaMestaCount = mesta.Count;
            }

            var tiskalniki = await PrenesiAsync("Tiskalniki", _apiService.GetTiskalnikiAsync(), napake);
            if (tiskalniki != null)
            {
                await _localDb.SaveTiskalnikiAsync(tiskalniki.Select(t => new TiskalnikCache
                {
                    TiskalnikID = t.TiskalnikID,
                    Naziv = t.Naziv ?? "",
                    TipTiskalnika = t.TipTiskalnika ?? "",
                    IpNaslov = t.IpNaslov,
                    Port = t.Port,
                    UsbPort = t.UsbPort,
                    JeAktiven = t.JeAktiven,
                    DatumSinhronizacije = zdaj
                }).ToList());
                result.TiskalnikiCount = tiskalniki.Count;
            }

            // Links are only added: pairs already stored locally are skipped, and local pairs
            // missing from the server stay in place.
            var povezave = await PrenesiAsync("ProizvodnaMestaTiskalniki", _apiService.GetProizvodnaMestaTiskalnikiAsync(), napake);
            if (povezave != null)
            {
                var obstojece = await _localDb.GetProizvodnaMestaTiskalnikiAsync();
                foreach (var p in povezave.Where(p => !obstojece.Any(o => o.ProizvodnoMestoID == p.ProizvodnoMestoID && o.TiskalnikID == p.TiskalnikID)))
                    await _localDb.SaveProizvodnoMestoTiskalnikAsync(p.ProizvodnoMestoID, p.TiskalnikID);
            }

            var skladisca = await PrenesiAsync("Skladisca", _apiService.GetSkladiscaAsync(), napake);
            if (skladisca != null)
            {
                await _localDb.SaveSkladiscaAsync(skladisca.Select(s => new SkladisceCache
                {
                    SkladisceID = s.SkladisceID,
                    Sifra = s.Sifra,
                    Naziv = s.Naziv,
                    TipSkladisca = s.TipSkladisca,
                    DatumSinhronizacije = zdaj
                }).ToList());
                result.SkladiscaCount = skladisca.Count;
            }

            // Stock is read for the warehouse named by the local "SkladisceID" setting, default
            // "1"; a value that does not parse also gives 1.
            var skladisceId = int.TryParse(await _localDb.GetNastavitevAsync("SkladisceID", "1"), out var nastavljeno) ? nastavljeno : 1;
            var zaloga = await VklopljenoAsync("SyncZaloga") ? await PrenesiAsync("Zaloga", _apiService.GetZalogaBySkladisceAsync(skladisceId), napake) : null;
            if (zaloga != null)
            {
                // The article name prefers ArtikelNaziv, then Naziv, then empty; EAN prefers
                // ArtikelEAN, and missing minimum or optimal stock becomes 0.
                await _localDb.SaveZalogaAsync(zaloga.Select(z => new ZalogaLokalno
                {
                    SkladisceID = skladisceId,
                    ArtikelID = z.ArtikelID,
                    ArtikelNaziv = z.ArtikelNaziv ?? z.Naziv ?? "",
                    EAN = z.ArtikelEAN ?? z.EAN,
                    KolicinaNaZalogi = z.KolicinaNaZalogi,
                    RazpolozljivaKolicina = z.RazpolozljivaKolicina,
                    MinZaloga = z.MinZaloga ?? 0,
                    OptimalnaZaloga = z.OptimalnaZaloga ?? 0,
                    DatumSinhronizacije = zdaj
                }).ToList());
            }

            var enote = await PrenesiAsync("EnoteMere", _apiService.GetEnoteMereAsync(), napake);
            if (enote != null)
            {
                await _localDb.SaveEnoteMereAsync(enote.Select(e => new EnotaMereCache
                {
                    EnotaMereID = e.EnotaMereID,
                    Oznaka = e.Oznaka,
                    Naziv = e.Naziv,
                    DatumSinhronizacije = zdaj
                }).ToList());
                result.EnoteMereCount = enote.Count;
            }

            var nabavne = await PrenesiAsync("SkupineNabavne", _apiService.GetSkupineNabavneAsync(), napake);
            if (nabavne != null)
            {
                await _localDb.SaveSkupineNabavneAsync(nabavne.Select(s => new SkupinaNabavnaCache
                {
                    SkupinaID = s.SkupinaID,
                    Sifra = s.Sifra,
                    Naziv = s.Naziv,
                    Opis = s.Opis,
                    ParentID = s.ParentID,
                    Aktivno = s.Aktivno,
                    DatumSinhronizacije = zdaj
                }).ToList());
                result.NabavneSkupineCount = nabavne.Count;
            }

            var cenovne = await PrenesiAsync("CenovneSkupine", _apiService.GetCenovneSkupineAsync(), napake);
            if (cenovne != null)
            {
                await _localDb.SaveCenovneSkupineAsync(cenovne.Select(c => new CenovnaSkupinaCache
                {
                    CenovnaSkupinaID = c.CenovnaSkupinaID,
                    PoslovalnicaID = c.PoslovalnicaID,
                    Sifra = c.Sifra,
                    Naziv = c.Naziv,
                    Popust = c.Popust,
                    JePOS = c.JePOS,
                    DatumSinhronizacije = zdaj
                }).ToList());
                result.CenovneSkupineCount = cenovne.Count;
            }

            var dobavitelji = await PrenesiAsync("Dobavitelji", _apiService.GetDobaviteljiAsync(), napake);
            if (dobavitelji != null)
            {
                await _localDb.SaveDobaviteljiAsync(dobavitelji.Select(d => new DobaviteljCache
                {
                    DobaviteljID = d.DobaviteljID,
                    Sifra = d.Sifra,
                    Naziv = d.Naziv,
                    DatumSinhronizacije = zdaj
                }).ToList());
                result.DobaviteljiCount = dobavitelji.Count;
            }

            var uporabniki = await PrenesiAsync("Uporabniki", _apiService.GetUporabnikiAsync(), napake);
            if (uporabniki != null)
            {
                await _localDb.SaveUporabnikiAsync(uporabniki.Select(u => new UporabnikCache
                {
                    UporabnikID = u.UporabnikID,
                    Ime = u.Ime,
                    Priimek = u.Priimek,
                    Email = u.Email,
                    Vloga = u.Vloga,
                    DatumSinhronizacije = zdaj
                }).ToList());
                result.UporabnikiCount = uporabniki.Count;
            }

            var poslovalnice = await PrenesiAsync("Poslovalnice", _apiService.GetPoslovalniceAsync(), napake);
            if (poslovalnice != null)
            {
                await _localDb.SavePoslovalniceAsync(poslovalnice.Select(p => new PoslovalnicaCache
                {
                    PoslovalnicaID = p.PoslovalnicaID,
                    SifraPoslovalnice = p.SifraPoslovalnice,
                    Naziv = p.Naziv,
                    Aktivno = p.Aktivno,
                    DatumSinhronizacije = zdaj
                }).ToList());
                result.PoslovalniceCount = poslovalnice.Count;
            }

            // Registers are downloaded only for the given branch and only when "SyncBlagajne" is
            // not "False"; no count is put in the result.
            var blagajne = await VklopljenoAsync("SyncBlagajne") ? await PrenesiAsync("Blagajne", _apiService.GetBlagajneByPoslovalnicaAsync(poslovalnicaId), napake) : null;
            if (blagajne != null)
            {
                await _localDb.SaveBlagajneAsync(blagajne.Select(b => new BlagajnaCache
                {
                    BlagajnaID = b.BlagajnaID,
                    SifraBlagajne = b.SifraBlagajne,
                    Naziv = b.Naziv,
                    Aktivno = b.Aktivno
                }).ToList());
            }

            // Only receipts of the given branch are imported; PosRacuniCount is the number of such
            // receipts on the server, not only the newly saved ones.
            var racuni = await PrenesiAsync("PosRacuni", _apiService.GetPosRacuniAsync(), napake);
            if (racuni != null)
                result.PosRacuniCount = await ShraniPosRacuneAsync(racuni.Where(r => r.PoslovalnicaID == poslovalnicaId).ToList(), napake);

            // Success only when every upload and download step added no error; the message lists
            // five of the counters.
            result.Success = napake.Count == 0;
            result.Message = $"Sinhronizirano: {result.ArtikliCount} artiklov, {result.KategorijeCount} kategorij, " +
                             $"{result.StrankeCount} strank, {result.DelavciCount} delavcev, {result.PosRacuniCount} računov.";
            if (napake.Count > 0)
                result.ErrorMessage = string.Join("; ", napake);
        }
        catch (Exception ex)
        {
            // Counts set before the exception stay in the returned result.
            result.Success = false;
            result.ErrorMessage = ex.Message;
        }

        return result;
    }

    /// <summary>
    /// Shrani račune poslovalnice (s postavkami in plačili), ki jih lokalno še ni. Vrne število računov poslovalnice.
    /// </summary>
    private async Task<int> ShraniPosRacuneAsync(List<PosRacunResponse> racuni, List<string> napake)
    {
        foreach (var r in racuni)
        {
            // Receipts already stored locally under this server ID are skipped, so repeated runs
            // do not save them twice.
            if (await _localDb.GetPosRacunByApiIdAsync(r.PosRacunID) != null)
                continue;

            // Each new receipt needs a separate detail call for its items and payments; a failed
            // call records an error and skips the receipt, which a later run tries again.
            var detail = await _apiService.GetPosRacunDetailAsync(r.PosRacunID);
            if (!detail.Success || detail.Data == null)
            {
                napake.Add($"{r.StevilkaRacuna}: {detail.ErrorMessage}");
                continue;
            }

            // The header comes from the list response: amounts are cast to decimal, a missing date
            // becomes the current time, a missing status becomes "Izdan", and the row is marked
            // synced since it came from the server. The returned local ID links the items and
            // payments saved next.
            var localId = await _localDb.SavePosRacunAsync(new PosRacunLokalno
            {
                PosRacunID = r.PosRacunID,
                RacunID = r.RacunID,
                PoslovalnicaID = r.PoslovalnicaID,
                BlagajnaID = r.BlagajnaID,
                StevilkaRacuna = r.StevilkaRacuna ?? "",
                DatumIzdaje = r.DatumIzdaje ?? DateTime.Now,
                ZnesekSkupaj = (decimal)r.ZnesekSkupaj,
                Popust = (decimal)r.Popust,
                PlaciloZnesek = (decimal)r.PlaciloZnesek,
                StrankaID = r.StrankaID,
                MizaID = r.MizaID,
                DelavecID = r.DelavecID,
                DelavecIme = r.UporabnikIme,
                JeSinhronizirano = true,
                JeFiskaliziran = r.JeFiskaliziran,
                ZOI = r.ZOI,
                EOR = r.EOR,
                QRVsebina = r.QRVsebina,
                FursStatus = r.FursStatus,
                FursNapaka = r.FursNapaka,
                FursOkolje = r.FursOkolje,
                FursNaknadno = r.FursNaknadno,
                Status = r.Status ?? "Izdan"
            });

            // Items are numbered from their position, starting at 1; ProdajnaCena becomes Cena,
            // and a null list saves an empty one.
            await _localDb.SavePosRacunPostavkeAsync(localId, (detail.Data.Postavke ?? new()).Select((p, i) => new PosRacunPostavkaLokalno
            {
                PosRacunLocalID = localId,
                ArtikelID = p.ArtikelID,
                ArtikelNaziv = p.ArtikelNaziv ?? "",
                Kolicina = p.Kolicina,
                Cena = p.ProdajnaCena,
                Popust = p.Popust,
                StopnjaDDV = p.StopnjaDDV,
                ZnesekSkupaj = p.ZnesekSkupaj,
                Opomba = p.Opomba,
                ZaporednaSt = i + 1
            }).ToList());

            // Each payment takes the receipt's issue date, or the current time when that is
            // missing.
            await _localDb.SavePosRacunPlacilaAsync(localId, (detail.Data.Placila ?? new()).Select(p => new PosRacunPlaciloLokalno
            {
                PosRacunLocalID = localId,
                NacinPlacilaID = p.NacinPlacilaID,
                NacinPlacilaNaziv = p.NacinPlacilaNaziv ?? "",
                Znesek = p.Znesek,
                DatumPlacila = r.DatumIzdaje ?? DateTime.Now
            }).ToList());
        }

        // Returns the size of the input list, counting receipts skipped as existing or as failed.
        return racuni.Count;
    }

    /// <summary>Ali je prenos vklopljen v zavihku Sinhronizacija (shranjeno "False" ga izklopi).</summary>
    private async Task<bool> VklopljenoAsync(string kljuc) => await _localDb.GetNastavitevAsync(kljuc) != "False";

    /// <summary>
    /// Awaits an API call that was already started. On success it logs the row count and returns
    /// the list, an empty list included; on failure it adds "type: message" to the shared error
    /// list, logs a failure without a count and returns null, so the caller skips saving.
    /// </summary>
    private async Task<List<T>?> PrenesiAsync<T>(string tipEntitete, Task<ApiResponse<List<T>>> klic, List<string> napake)
    {
        var odgovor = await klic;
        if (odgovor.Success && odgovor.Data != null)
        {
            await _localDb.LogSyncAsync(tipEntitete, odgovor.Data.Count, true);
            return odgovor.Data;
        }

        napake.Add($"{tipEntitete}: {odgovor.ErrorMessage}");
        await _localDb.LogSyncAsync(tipEntitete, null, false, odgovor.ErrorMessage);
        return null;
    }

    /// <summary>
    /// Success means no row failed; the message is always set and the errors are joined with "; ".
    /// </summary>
    private static SyncResult Rezultat(string sporocilo, List<string> napake) => new()
    {
        Success = napake.Count == 0,
        Message = sporocilo,
        ErrorMessage = napake.Count == 0 ? null : string.Join("; ", napake)
    };
}

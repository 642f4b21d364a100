/*
 * Keeps the till's local SQLite store in one file under the app data directory: server code lists
 * cached for offline use, device settings and login, and orders, receipts, cash-register closings
 * and other records waiting for synchronization. Every public method other than InitializeAsync
 * reaches the connection through DbAsync, which runs InitializeAsync first, so callers need no
 * separate setup step. Server lists are written through three shared helpers: upsert by key,
 * replace the whole table, or replace the child rows of one parent inside a transaction. Reads
 * load rows and often filter or sort them in memory. Records with a local key are saved through
 * ShraniAsync and later marked as synchronized with the IDs and numbers the server assigned.
 */
using LorlaNex.Models.LocalCache;
using Microsoft.Maui.Storage;
using SQLite;

namespace LorlaNex.Services;

/// <summary>
/// Lokalna SQLite baza (ena datoteka v AppDataDirectory): cache šifrantov, nastavitve, prijava,
/// naročila, računi, zaključki in vse, kar čaka na sinhronizacijo.
/// </summary>
public class LocalDbService : ILocalDbService
{
    /// <summary>
    /// File name of the database, joined with the app data directory in InitializeAsync; a
    /// different name points the app at a different file.
    /// </summary>
    private const string ImeBaze = "eposterminal.db3";
    /// <summary>
    /// Status value that marks an offline transaction as delivered. The pending queries exclude
    /// rows with exactly this value, and the status update stamps the synchronization time only
    /// when this value is set.
    /// </summary>
    private const string SinhroniziranoStatus = "Sinhronizirano";

    /// <summary>
    /// Every entity type stored here. InitializeAsync creates a table for each one that does not
    /// exist yet, and ClearAllDataAsync empties all of them except the login and settings tables,
    /// so a new cached type must be listed here to get both.
    /// </summary>
    private static readonly Type[] Tabele =
    {
        typeof(ArtikelCache), typeof(CrtnaKodaCache), typeof(NacinPlacilaCache), typeof(StrankaCache),
        typeof(BlagajnaCache), typeof(OfflineTransakcija), typeof(Prostor), typeof(Miza), typeof(DelavecCache),
        typeof(SessionInfo), typeof(NastavitveCache), typeof(Nastavitev), typeof(PrijavaInfo), typeof(SyncLog),
        typeof(SkupinaArtiklovProdajnaCache), typeof(CenikCache), typeof(HappyHourCache), typeof(HappyHourArtikelCache),
        typeof(HappyHourBlagajnaCache), typeof(NarociloLokalno), typeof(NarociloPostavkaLokalno),
        typeof(ArtikelProizvodnoMestoCache), typeof(NarociloPlaciloLokalno), typeof(ProizvodnoMestoCache),
        typeof(TiskalnikCache), typeof(ProizvodnoMestoTiskalnikCache), typeof(PosRacunLokalno),
        typeof(PosRacunPostavkaLokalno), typeof(PosRacunPlaciloLokalno), typeof(Stevilcenje), typeof(Menjalnina),
        typeof(ZalogaLokalno), typeof(NabavniArtikelCache), typeof(OpombaPredloga), typeof(ZakljucekBlagajneLokalno),
        typeof(ZakljucekDDVSpecLokalno), typeof(ZakljucekNaciniPlacilLokalno), typeof(ZakljucekNatakarjiLokalno),
        typeof(SkladisceCache), typeof(EnotaMereCache), typeof(SkupinaNabavnaCache), typeof(CenovnaSkupinaCache),
        typeof(DobaviteljCache), typeof(UporabnikCache), typeof(PoslovalnicaCache)
    };

    /// <summary>
    /// Allows one initializer at a time, so concurrent first calls don't each open a connection and
    /// create tables.
    /// </summary>
    private readonly SemaphoreSlim _initLock = new(1, 1);
    /// <summary>
    /// Stays null until the tables exist; it is assigned only at the end of InitializeAsync, so a
    /// caller that sees a value gets a connection whose tables are already created.
    /// </summary>
    private SQLiteAsyncConnection? _db;

    public async Task InitializeAsync()
    {
        // Fast path once the connection exists, without taking the lock.
        if (_db != null) return;
        await _initLock.WaitAsync();
        try
        {
            // Checked again under the lock: a caller that waited while another one finished
            // initializing returns here instead of opening a second connection.
            if (_db != null) return;
            var db = new SQLiteAsyncConnection(Path.Combine(FileSystem.AppDataDirectory, ImeBaze));
            // Tables are created before the connection is published in _db; if creation throws,
            // _db stays null and the next call tries again.
            await db.CreateTablesAsync(CreateFlags.None, Tabele);
            _db = db;
        }
        finally
        {
            // Released in finally, so a failed initialization doesn't leave later callers waiting
            // on the semaphore.
            _initLock.Release();
        }
    }

    /// <summary>
    /// Single way to the connection for the rest of the class; awaiting InitializeAsync makes every
    /// method usable without an explicit setup call beforehand.
    /// </summary>
    private async Task<SQLiteAsyncConnection> DbAsync()
    {
        await InitializeAsync();
        // Non-null here because InitializeAsync either assigns _db or throws.
        return _db!;
    }

    // Šifranti s strežnika: vstavi nove, posodobi obstoječe (po ključu)
    private async Task UpsertAsync<T>(IEnumerable<T> zapisi) =>
        await (await DbAsync()).InsertAllAsync(zapisi, "OR REPLACE");

    // Seznami brez strežniškega ključa: vsebino tabele zamenja seznam
    private async Task ZamenjajVseAsync<T>(IEnumerable<T> zapisi) where T : new() =>
        await (await DbAsync()).RunInTransactionAsync(c =>
        {
            // Delete and insert run in one transaction, so a failed insert rolls back and the old
            // contents stay; an empty list leaves the table empty. Used for server lists that have
            // no key of their own to upsert by.
            c.DeleteAll<T>();
            // false keeps InsertAll from opening its own transaction, since it already runs inside
            // the one opened here.
            c.InsertAll(zapisi, false);
        });

    // Podrejene vrstice (postavke, plačila ...) enega zapisa: stare zamenja nov seznam
    private async Task ZamenjajPodrejeneAsync<T>(string tabela, string stolpec, int id, IEnumerable<T> zapisi) =>
        await (await DbAsync()).RunInTransactionAsync(c =>
        {
            // Table and column names are spliced into the SQL text, so callers pass the mapped
            // table name and a column name taken with nameof; only the parent ID is bound as a
            // parameter. Every existing child of that parent is removed, so an empty list clears
            // them.
            c.Execute($"DELETE FROM \"{tabela}\" WHERE \"{stolpec}\" = ?", id);
            // New children are inserted in the same transaction, so a failure here also rolls back
            // the delete and the previous set stays.
            c.InsertAll(zapisi, false);
        });

    /// <summary>
    /// Loads the whole table into memory; the date-range, text and sort steps in the callers run
    /// over this list rather than in SQL.
    /// </summary>
    private async Task<List<T>> VseAsync<T>() where T : new() => await (await DbAsync()).Table<T>().ToListAsync();

    /// <summary>
    /// Looks up by primary key and yields null when no row has that key, which the update methods
    /// below treat as a silent no-op.
    /// </summary>
    private async Task<T?> NajdiAsync<T>(object kljuc) where T : class, new() => await (await DbAsync()).FindAsync<T>(kljuc);

    /// <summary>
    /// Shared save for records with a local key, used for orders, receipts, exchange records and
    /// closings; the caller passes the object's key together with a function that reads it.
    /// </summary>
    private async Task<int> ShraniAsync<T>(T zapis, int localId, Func<int> novId)
    {
        // Obtained once so insert or update and the key read below work on the same initialized
        // connection.
        var db = await DbAsync();
        // Key 0 means the record has not been stored yet, so it is inserted; any other value
        // updates the existing row with that key.
        if (localId == 0) await db.InsertAsync(zapis);
        else await db.UpdateAsync(zapis);
        // novId is evaluated only after the write, so it reads the key as it stands on the object
        // at that point, and that value is what the Save... methods return.
        return novId();
    }

    private static bool VObdobju(DateTime datum, DateTime? od, DateTime? @do) =>
        (od == null || datum >= od) && (@do == null || datum < @do);

    // ==================== PROIZVODNA MESTA ====================
    public Task SaveProizvodnaMestaAsync(List<ProizvodnoMestoCache> mesta) => UpsertAsync(mesta);

    /// <summary>
    /// Sorted in memory by the server ID, giving a stable order for lists.
    /// </summary>
    public async Task<List<ProizvodnoMestoCache>> GetProizvodnaMestaAsync() =>
        (await VseAsync<ProizvodnoMestoCache>()).OrderBy(m => m.ProizvodnoMestoID).ToList();

    /// <summary>
    /// Null when the production place is not in the cache.
    /// </summary>
    public Task<ProizvodnoMestoCache?> GetProizvodnoMestoByIdAsync(int id) => NajdiAsync<ProizvodnoMestoCache>(id);

    // ==================== TISKALNIKI ====================
    public Task SaveTiskalnikiAsync(List<TiskalnikCache> tiskalniki) => UpsertAsync(tiskalniki);

    /// <summary>
    /// All printers, active or not; GetAktivneTiskalnikeAsync filters by the active flag in SQL.
    /// </summary>
    public Task<List<TiskalnikCache>> GetTiskalnikiAsync() => VseAsync<TiskalnikCache>();

    public async Task<List<TiskalnikCache>> GetAktivneTiskalnikeAsync() =>
        await (await DbAsync()).Table<TiskalnikCache>().Where(t => t.JeAktiven).ToListAsync();

    // ==================== PROIZVODNA MESTA - TISKALNIKI (M:N) ====================
    public async Task SaveProizvodnoMestoTiskalnikAsync(int proizvodnoMestoId, int tiskalnikId, bool jePrivzet = false)
    {
        // One connection for both the read of the links and the transaction that writes them.
        var db = await DbAsync();
        // Loads every link of this production place, so the link for this printer can be found and
        // the others can lose their default flag.
        var povezave = await db.Table<ProizvodnoMestoTiskalnikCache>().Where(p => p.ProizvodnoMestoID == proizvodnoMestoId).ToListAsync();
        // Reuses the existing link for this printer if there is one; a new link goes to the end of
        // the order, so with two existing links it gets VrstniRed 3.
        var povezava = povezave.FirstOrDefault(p => p.TiskalnikID == tiskalnikId)
            ?? new ProizvodnoMestoTiskalnikCache { ProizvodnoMestoID = proizvodnoMestoId, TiskalnikID = tiskalnikId, VrstniRed = povezave.Count + 1 };
        // Applied to both reused and new links; passing false only drops the flag from this link
        // and does not choose another default.
        povezava.JePrivzet = jePrivzet;
        // Stamped on every save, including when only the default flag changed.
        povezava.DatumSinhronizacije = DateTime.Now;

        // Clearing the other defaults and saving this link happen in one transaction, so a failure
        // leaves the previous default in place.
        await db.RunInTransactionAsync(c =>
        {
            // Privzet je lahko le en tiskalnik mesta
            if (jePrivzet)
                foreach (var p in povezave.Where(p => p.JePrivzet && p.ID != povezava.ID))
                {
                    // For a new link ID is still 0, so every link that currently holds the default
                    // flag is cleared.
                    p.JePrivzet = false;
                    c.Update(p);
                }
            // ID 0 means the link was created in this call and has never been stored.
            if (povezava.ID == 0) c.Insert(povezava);
            else c.Update(povezava);
        });
    }

    /// <summary>
    /// Deletes by the link row's own ID, not by production place or printer ID.
    /// </summary>
    public async Task DeleteProizvodnoMestoTiskalnikAsync(int id) =>
        await (await DbAsync()).DeleteAsync<ProizvodnoMestoTiskalnikCache>(id);

    public Task<List<ProizvodnoMestoTiskalnikCache>> GetProizvodnaMestaTiskalnikiAsync() => VseAsync<ProizvodnoMestoTiskalnikCache>();

    /// <summary>
    /// Printers of one production place in the order used for printing.
    /// </summary>
    public async Task<List<TiskalnikCache>> GetTiskalnikiZaProizvodnoMestoAsync(int proizvodnoMestoId)
    {
        var db = await DbAsync();
        var povezave = await db.Table<ProizvodnoMestoTiskalnikCache>().Where(p => p.ProizvodnoMestoID == proizvodnoMestoId).ToListAsync();
        var tiskalniki = await db.Table<TiskalnikCache>().ToListAsync();
        // Default printer first (true sorts above false when descending), then by VrstniRed; a
        // link whose printer is not in the cache yields null and OfType drops it.
        return povezave.OrderByDescending(p => p.JePrivzet).ThenBy(p => p.VrstniRed)
            .Select(p => tiskalniki.FirstOrDefault(t => t.TiskalnikID == p.TiskalnikID))
            .OfType<TiskalnikCache>()
            .ToList();
    }

    /// <summary>
    /// Reverse lookup through the same links: the production places that a printer serves.
    /// </summary>
    public async Task<List<ProizvodnoMestoCache>> GetProizvodnaMestaZaTiskalnikAsync(int tiskalnikId)
    {
        var db = await DbAsync();
        var povezave = await db.Table<ProizvodnoMestoTiskalnikCache>().Where(p => p.TiskalnikID == tiskalnikId).ToListAsync();
        var mesta = await db.Table<ProizvodnoMestoCache>().ToListAsync();
        // Ordered by VrstniRed only, so the default flag plays no part here; links to places
        // missing from the cache are dropped.
        return povezave.OrderBy(p => p.VrstniRed)
            .Select(p => mesta.FirstOrDefault(m => m.ProizvodnoMestoID == p.ProizvodnoMestoID))
            .OfType<ProizvodnoMestoCache>()
            .ToList();
    }

    // ==================== ARTIKLI ====================
    public Task SaveArtikliAsync(List<ArtikelCache> artikli) => UpsertAsync(artikli);

    /// <summary>
    /// Every cached article, in storage order; SearchArtikliAsync sorts by name instead.
    /// </summary>
    public Task<List<ArtikelCache>> GetArtikliAsync() => VseAsync<ArtikelCache>();

    /// <summary>
    /// Tries the article's main EAN first and only then the table of additional barcodes.
    /// </summary>
    public async Task<ArtikelCache?> GetArtikelByEanAsync(string ean)
    {
        var db = await DbAsync();
        var artikel = await db.Table<ArtikelCache>().Where(a => a.EAN == ean).FirstOrDefaultAsync();
        // A match on the main EAN wins even if the same code also appears among the additional
        // barcodes.
        if (artikel != null) return artikel;

        // Dodatne črtne kode artikla
        var koda = await GetCrtnaKodaByEanAsync(ean);
        // An additional code whose article is missing from the cache yields null, the same result
        // as an unknown code.
        return koda == null ? null : await GetArtikelByIdAsync(koda.ArtikelID);
    }

    public Task<ArtikelCache?> GetArtikelByIdAsync(int artikelId) => NajdiAsync<ArtikelCache>(artikelId);

    /// <summary>
    /// Matches name, code or EAN over all cached articles, sorted by name.
    /// </summary>
    public async Task<List<ArtikelCache>> SearchArtikliAsync(string searchText)
    {
        // A null search text is treated as empty and surrounding spaces are trimmed before
        // matching.
        var niz = searchText?.Trim() ?? "";
        return (await VseAsync<ArtikelCache>())
            .Where(a => Vsebuje(a.Naziv, niz) || Vsebuje(a.Sifra, niz) || Vsebuje(a.EAN, niz))
            .OrderBy(a => a.Naziv)
            .ToList();
    }

    /// <summary>
    /// A null field never matches; the comparison is ordinal and ignores case.
    /// </summary>
    private static bool Vsebuje(string? vrednost, string niz) =>
        vrednost?.Contains(niz, StringComparison.OrdinalIgnoreCase) == true;

    // ==================== ČRTNE KODE ====================
    public Task SaveCrtneKodeAsync(List<CrtnaKodaCache> kode) => UpsertAsync(kode);

    /// <summary>
    /// Looks only in the additional barcodes; GetArtikelByEanAsync uses it as its fallback.
    /// </summary>
    public async Task<CrtnaKodaCache?> GetCrtnaKodaByEanAsync(string ean) =>
        await (await DbAsync()).Table<CrtnaKodaCache>().Where(k => k.EAN == ean).FirstOrDefaultAsync();

    // ==================== NAČINI PLAČIL ====================
    public Task SaveNaciniPlacilAsync(List<NacinPlacilaCache> nacini) => UpsertAsync(nacini);

    /// <summary>
    /// Inactive payment methods are left out in SQL, and the rest come back in their configured
    /// order.
    /// </summary>
    public async Task<List<NacinPlacilaCache>> GetNaciniPlacilAsync() =>
        await (await DbAsync()).Table<NacinPlacilaCache>().Where(n => n.Aktivno).OrderBy(n => n.VrstniRed).ToListAsync();

    // ==================== STRANKE ====================
    public Task SaveStrankeAsync(List<StrankaCache> stranke) => UpsertAsync(stranke);

    /// <summary>
    /// Searches company, full name, code, phone and e-mail; an empty or null search text explicitly
    /// returns every customer.
    /// </summary>
    public async Task<List<StrankaCache>> SearchStrankeAsync(string searchText)
    {
        var niz = searchText?.Trim() ?? "";
        // First and last name are joined with a space, so a query spanning both names matches. The
        // sort uses the company name when it is set, otherwise the last name, and then the first
        // name.
        return (await VseAsync<StrankaCache>())
            .Where(s => niz == "" || Vsebuje(s.NazivPodjetja, niz) || Vsebuje($"{s.Ime} {s.Priimek}", niz)
                || Vsebuje(s.SifraStranke, niz) || Vsebuje(s.Telefon, niz) || Vsebuje(s.Email, niz))
            .OrderBy(s => s.NazivPodjetja ?? s.Priimek).ThenBy(s => s.Ime)
            .ToList();
    }

    /// <summary>
    /// Null when the customer is not cached.
    /// </summary>
    public Task<StrankaCache?> GetStrankaByIdAsync(int strankaId) => NajdiAsync<StrankaCache>(strankaId);

    // ==================== BLAGAJNE ====================
    public Task SaveBlagajneAsync(List<BlagajnaCache> blagajne) => UpsertAsync(blagajne);

    public Task<List<BlagajnaCache>> GetBlagajneAsync() => VseAsync<BlagajnaCache>();

    // ==================== OFFLINE TRANSAKCIJE ====================
    public async Task SaveOfflineTransakcijoAsync(OfflineTransakcija transakcija) =>
        await (await DbAsync()).InsertAsync(transakcija);

    /// <summary>Transakcije, ki še niso na strežniku (status ni "Sinhronizirano").</summary>
    public async Task<List<OfflineTransakcija>> GetPendingTransakcijeAsync() =>
        await (await DbAsync()).Table<OfflineTransakcija>().Where(t => t.Status != SinhroniziranoStatus)
            .OrderBy(t => t.DatumKreiranja).ToListAsync();

    /// <summary>
    /// Sets a new status on a queued transaction; an unknown local ID is ignored.
    /// </summary>
    public async Task UpdateTransakcijaStatusAsync(int localId, string status, string? error = null)
    {
        var transakcija = await NajdiAsync<OfflineTransakcija>(localId);
        if (transakcija == null) return;
        transakcija.Status = status;
        // Overwritten on every call, so a call without an error clears the message of an earlier
        // failed attempt.
        transakcija.ErrorMessage = error;
        // The synchronization time is stamped only for the delivered status; other statuses leave
        // it as it was.
        if (status == SinhroniziranoStatus) transakcija.DatumSinhronizacije = DateTime.Now;
        await (await DbAsync()).UpdateAsync(transakcija);
    }

    /// <summary>
    /// Removes the row by local ID whatever its status.
    /// </summary>
    public async Task DeleteTransakcijaAsync(int localId) =>
        await (await DbAsync()).DeleteAsync<OfflineTransakcija>(localId);

    /// <summary>
    /// Same filter as GetPendingTransakcijeAsync, counted in SQL without loading the rows.
    /// </summary>
    public async Task<int> GetPendingTransakcijeCountAsync() =>
        await (await DbAsync()).Table<OfflineTransakcija>().Where(t => t.Status != SinhroniziranoStatus).CountAsync();

    // ==================== SESSION ====================
    public async Task SaveSessionAsync(SessionInfo session) => await (await DbAsync()).InsertOrReplaceAsync(session);

    /// <summary>
    /// Returns the first stored session row, or null when there is none.
    /// </summary>
    public async Task<SessionInfo?> GetSessionAsync() => await (await DbAsync()).Table<SessionInfo>().FirstOrDefaultAsync();

    /// <summary>
    /// Removes every stored session row.
    /// </summary>
    public async Task ClearSessionAsync() => await (await DbAsync()).DeleteAllAsync<SessionInfo>();

    // ==================== NASTAVITVE ====================
    public async Task SaveNastavitevAsync(string kljuc, string vrednost, string? opis = null) =>
        await (await DbAsync()).InsertOrReplaceAsync(new Nastavitev
        {
            Kljuc = kljuc,
            Vrednost = vrednost,
            Opis = opis,
            DatumSpremembe = DateTime.Now
        });

    /// <summary>
    /// The default is returned both when the key is missing and when its stored value is null.
    /// </summary>
    public async Task<string?> GetNastavitevAsync(string kljuc, string? privzetaVrednost = null) =>
        (await NajdiAsync<Nastavitev>(kljuc))?.Vrednost ?? privzetaVrednost;

    /// <summary>
    /// Null values become empty strings in the dictionary.
    /// </summary>
    public async Task<Dictionary<string, string>> GetAllNastavitveAsync() =>
        (await VseAsync<Nastavitev>()).ToDictionary(n => n.Kljuc, n => n.Vrednost ?? "");

    /// <summary>
    /// Deletes by key; a missing key changes nothing.
    /// </summary>
    public async Task DeleteNastavitevAsync(string kljuc) => await (await DbAsync()).DeleteAsync<Nastavitev>(kljuc);

    // ==================== PRIJAVA ====================
    public async Task SavePrijavaAsync(PrijavaInfo prijava) => await (await DbAsync()).InsertOrReplaceAsync(prijava);

    /// <summary>
    /// Reads the first stored login row, or null when none is stored.
    /// </summary>
    public async Task<PrijavaInfo?> GetPrijavaAsync() => await (await DbAsync()).Table<PrijavaInfo>().FirstOrDefaultAsync();

    /// <summary>
    /// ClearAllDataAsync keeps this table, so only this method removes the stored login.
    /// </summary>
    public async Task ClearPrijavaAsync() => await (await DbAsync()).DeleteAllAsync<PrijavaInfo>();

    /// <summary>
    /// Switches the stored login to another business unit and till.
    /// </summary>
    public async Task UpdatePoslovalnicaBlagajnaAsync(int poslovalnicaId, string poslovalnicaNaziv,
        int blagajnaId, string blagajnaNaziv)
    {
        // Without a stored login there is nothing to update, so the call is skipped silently.
        var prijava = await GetPrijavaAsync();
        if (prijava == null) return;
        prijava.PoslovalnicaID = poslovalnicaId;
        prijava.PoslovalnicaNaziv = poslovalnicaNaziv;
        prijava.BlagajnaID = blagajnaId;
        prijava.BlagajnaNaziv = blagajnaNaziv;
        await (await DbAsync()).UpdateAsync(prijava);
    }

    // ==================== SYNC LOG ====================
    public async Task LogSyncAsync(string tipEntitete, int? stevilo, bool uspeh, string? sporocilo = null) =>
        await (await DbAsync()).InsertAsync(new SyncLog
        {
            TipEntitete = tipEntitete,
            SteviloSinhroniziranih = stevilo,
            Uspeh = uspeh,
            Sporocilo = sporocilo,
            Datum = DateTime.Now
        });

    // ==================== PROSTORI ====================
    public async Task<List<Prostor>> GetProstoriAsync(int poslovalnicaId) =>
        await (await DbAsync()).Table<Prostor>().Where(p => p.PoslovalnicaID == poslovalnicaId)
            .OrderBy(p => p.VrstniRed).ToListAsync();

    /// <summary>
    /// Plain insert for a new room.
    /// </summary>
    public async Task SaveProstorAsync(Prostor prostor) => await (await DbAsync()).InsertAsync(prostor);

    /// <summary>
    /// Updates the row with the room's primary key.
    /// </summary>
    public async Task UpdateProstorAsync(Prostor prostor) => await (await DbAsync()).UpdateAsync(prostor);

    /// <summary>
    /// Deletes the room row only; tables that refer to it are not touched here.
    /// </summary>
    public async Task DeleteProstorAsync(int prostorId) => await (await DbAsync()).DeleteAsync<Prostor>(prostorId);

    // ==================== MIZE ====================
    public async Task<List<Miza>> GetMizeAsync(int prostorId) =>
        await (await DbAsync()).Table<Miza>().Where(m => m.ProstorID == prostorId).ToListAsync();

    /// <summary>
    /// Unlike GetMizeAsync, selects tables by business unit across all rooms.
    /// </summary>
    public async Task<List<Miza>> GetAllMizeAsync(int poslovalnicaId) =>
        await (await DbAsync()).Table<Miza>().Where(m => m.PoslovalnicaID == poslovalnicaId).ToListAsync();

    /// <summary>
    /// Plain insert for a new table.
    /// </summary>
    public async Task SaveMizaAsync(Miza miza) => await (await DbAsync()).InsertAsync(miza);

    /// <summary>
    /// Updates all columns of the row with the table's primary key.
    /// </summary>
    public async Task UpdateMizaAsync(Miza miza) => await (await DbAsync()).UpdateAsync(miza);

    /// <summary>
    /// Deletes the table by its ID.
    /// </summary>
    public async Task DeleteMizaAsync(int mizaId) => await (await DbAsync()).DeleteAsync<Miza>(mizaId);

    /// <summary>
    /// Writes only the status column through raw SQL and leaves every other column as it is. The
    /// quoted table and column names must match how Miza is mapped, and an unknown ID updates
    /// nothing.
    /// </summary>
    public async Task UpdateMizaStatusAsync(int mizaId, string status) =>
        await (await DbAsync()).ExecuteAsync("UPDATE \"Mize\" SET \"Status\" = ? WHERE \"MizaID\" = ?", status, mizaId);

    // ==================== DELAVCI ====================
    public Task SaveDelavciAsync(List<DelavecCache> delavci) => UpsertAsync(delavci);

    /// <summary>
    /// Only active workers can be found by PIN; the first matching row is returned.
    /// </summary>
    public async Task<DelavecCache?> GetDelavecByPinAsync(string pin) =>
        await (await DbAsync()).Table<DelavecCache>().Where(d => d.PIN == pin && d.Aktivno).FirstOrDefaultAsync();

    /// <summary>
    /// Active workers with exactly this role.
    /// </summary>
    public async Task<List<DelavecCache>> GetDelavciByVlogaAsync(string vloga) =>
        await (await DbAsync()).Table<DelavecCache>().Where(d => d.Vloga == vloga && d.Aktivno).ToListAsync();

    /// <summary>
    /// All workers, inactive ones included.
    /// </summary>
    public Task<List<DelavecCache>> GetAllDelavciAsync() => VseAsync<DelavecCache>();

    // ==================== KATEGORIJE ====================
    public Task SaveKategorijeAsync(List<SkupinaArtiklovProdajnaCache> kategorije) => UpsertAsync(kategorije);

    /// <summary>
    /// Sorted by configured order and then name; the two methods below filter this sorted list, so
    /// they keep the same order.
    /// </summary>
    public async Task<List<SkupinaArtiklovProdajnaCache>> GetKategorijeAsync() =>
        (await VseAsync<SkupinaArtiklovProdajnaCache>()).OrderBy(k => k.VrstniRed).ThenBy(k => k.Naziv).ToList();

    /// <summary>
    /// Top-level categories are the ones without a parent; inactive ones are left out.
    /// </summary>
    public async Task<List<SkupinaArtiklovProdajnaCache>> GetGlavneKategorijeAsync() =>
        (await GetKategorijeAsync()).Where(k => k.Aktivno && k.ParentID == null).ToList();

    /// <summary>
    /// Only direct children of the given parent; deeper levels need another call with a child's ID.
    /// </summary>
    public async Task<List<SkupinaArtiklovProdajnaCache>> GetPodkategorijeAsync(int parentId) =>
        (await GetKategorijeAsync()).Where(k => k.Aktivno && k.ParentID == parentId).ToList();

    // ==================== CENIKI ====================
    public Task SaveCenikiAsync(List<CenikCache> ceniki) => ZamenjajVseAsync(ceniki);

    /// <summary>
    /// Cena iz veljavnih cenikov: cenik stranke, nato cenik cenovne skupine, nato osnovni cenik;
    /// brez cenika prodajna cena artikla.
    /// </summary>
    public async Task<decimal> GetCenaAsync(int artikelId, int? cenovnaSkupinaId = null, int? strankaId = null)
    {
        // One timestamp, so every validity check compares against the same moment.
        var zdaj = DateTime.Now;
        // Article and active flag are filtered in SQL, the validity window in memory; both ends
        // are inclusive and a null end is open. Sorting by start date descending makes each
        // FirstOrDefault below pick the most recently started list.
        var veljavni = (await (await DbAsync()).Table<CenikCache>().Where(c => c.ArtikelID == artikelId && c.Aktivno).ToListAsync())
            .Where(c => c.VeljavnostOd <= zdaj && (c.VeljavnostDo == null || c.VeljavnostDo >= zdaj))
            .OrderByDescending(c => c.VeljavnostOd)
            .ToList();

        // Priority: a list for this customer, then a list for the price group that is not tied to
        // a customer, then the base list with neither. With customer 5 having no list, group 2 at
        // 8.50 and a base list at 10.00, the result is 8.50. A customer list matches whatever
        // group it names.
        var cenik = (strankaId.HasValue ? veljavni.FirstOrDefault(c => c.StrankaID == strankaId) : null)
            ?? (cenovnaSkupinaId.HasValue ? veljavni.FirstOrDefault(c => c.StrankaID == null && c.CenovnaSkupinaID == cenovnaSkupinaId) : null)
            ?? veljavni.FirstOrDefault(c => c.StrankaID == null && c.CenovnaSkupinaID == null);
        // A list that is found returns its price even when it is 0.
        if (cenik != null) return cenik.Cena;

        // Without any valid list the article's selling price is used, and 0 when the article
        // itself is not cached.
        return (await GetArtikelByIdAsync(artikelId))?.ProdajnaCena ?? 0;
    }

    // ==================== HAPPY HOUR ====================
    public async Task SaveHappyHourAsync(List<HappyHourCache> happyHours, List<HappyHourArtikelCache> artikli, List<HappyHourBlagajnaCache> blagajne) =>
        await (await DbAsync()).RunInTransactionAsync(c =>
        {
            // All three tables are emptied and refilled in one transaction, so article and till
            // rows never outlive a happy hour from an earlier download, and a failure keeps the
            // previous set.
            c.DeleteAll<HappyHourCache>();
            c.DeleteAll<HappyHourArtikelCache>();
            c.DeleteAll<HappyHourBlagajnaCache>();
            // The lists are inserted as given; the links between them come from the caller.
            c.InsertAll(happyHours, false);
            c.InsertAll(artikli, false);
            c.InsertAll(blagajne, false);
        });

    /// <summary>
    /// Aktiven happy hour, ki velja ta trenutek. DanVTednu: 1 = ponedeljek ... 7 = nedelja, null = vsak dan.
    /// </summary>
    public async Task<HappyHourCache?> GetTrenutniHappyHourAsync()
    {
        var zdaj = DateTime.Now;
        // DayOfWeek counts Sunday as 0 and Monday as 1, so Sunday is mapped to 7 and the other
        // days keep their number, giving 1 for Monday through 7 for Sunday.
        var dan = zdaj.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)zdaj.DayOfWeek;
        // Time of day only, compared with the happy hour's start and end times.
        var ura = zdaj.TimeOfDay;
        // Among active happy hours the one with the lowest ID that matches wins. The start time is
        // inclusive and the end time exclusive, so for 16:00 to 18:00 a time of exactly 18:00 no
        // longer counts.
        return (await (await DbAsync()).Table<HappyHourCache>().Where(h => h.Aktivno).OrderBy(h => h.HappyHourID).ToListAsync())
            .FirstOrDefault(h => (h.DanVTednu == null || h.DanVTednu == dan) && h.UraOd <= ura && ura < h.UraDo);
    }

    /// <summary>
    /// Articles linked to one happy hour; empty when it has none.
    /// </summary>
    public async Task<List<HappyHourArtikelCache>> GetHappyHourArtikliAsync(int happyHourId) =>
        await (await DbAsync()).Table<HappyHourArtikelCache>().Where(a => a.HappyHourID == happyHourId).ToListAsync();

    /// <summary>
    /// Tills linked to one happy hour; empty when it has none.
    /// </summary>
    public async Task<List<HappyHourBlagajnaCache>> GetHappyHourBlagajneAsync(int happyHourId) =>
        await (await DbAsync()).Table<HappyHourBlagajnaCache>().Where(b => b.HappyHourID == happyHourId).ToListAsync();

    // ==================== NAROČILA ====================
    public Task<int> SaveNarociloAsync(NarociloLokalno narocilo) =>
        ShraniAsync(narocilo, narocilo.LocalID, () => narocilo.LocalID);

    /// <summary>Naročila, ki še niso plačana ali stornirana.</summary>
    public async Task<List<NarociloLokalno>> GetAktivnaNarocilaAsync() =>
        (await GetAllNarocilaAsync()).Where(n => !n.JePlacano && n.Status != "Placano" && n.Status != "Stornirano").ToList();

    /// <summary>
    /// Null when no order has this local ID.
    /// </summary>
    public Task<NarociloLokalno?> GetNarociloAsync(int localId) => NajdiAsync<NarociloLokalno>(localId);

    /// <summary>
    /// Finds the local copy by the server order ID that UpdateNarociloSyncAsync stores.
    /// </summary>
    public async Task<NarociloLokalno?> GetNarociloByApiIdAsync(int apiId) =>
        await (await DbAsync()).Table<NarociloLokalno>().Where(n => n.NarociloID == apiId).FirstOrDefaultAsync();

    /// <summary>
    /// Changes the status of an order and its modification time.
    /// </summary>
    public async Task UpdateNarociloStatusAsync(int localId, string status)
    {
        // An unknown local ID is ignored.
        var narocilo = await GetNarociloAsync(localId);
        if (narocilo == null) return;
        narocilo.Status = status;
        narocilo.DatumSpremembe = DateTime.Now;
        await (await DbAsync()).UpdateAsync(narocilo);
    }

    /// <summary>Zapiše, da je naročilo na strežniku (ID in številka s strežnika).</summary>
    public async Task UpdateNarociloSyncAsync(int localId, int narociloId, string stevilkaNarocila, string? status = null)
    {
        // An unknown local ID is ignored.
        var narocilo = await GetNarociloAsync(localId);
        if (narocilo == null) return;
        narocilo.NarociloID = narociloId;
        narocilo.StevilkaNarocila = stevilkaNarocila;
        // The status is changed only when one is given, so the sync can record the server ID and
        // number without touching the local status.
        if (status != null) narocilo.Status = status;
        // Sets the flag that GetPendingNarocilaAsync checks, so the order leaves the pending list.
        narocilo.JeSinhronizirano = true;
        narocilo.DatumSpremembe = DateTime.Now;
        await (await DbAsync()).UpdateAsync(narocilo);
    }

    public Task SaveNarociloPostavkeAsync(int narociloLocalId, List<NarociloPostavkaLokalno> postavke)
    {
        // Each line is stamped with the parent's local ID before saving, because the replace
        // helper deletes and inserts by that column; this changes the caller's objects.
        postavke.ForEach(p => p.NarociloLocalID = narociloLocalId);
        return ZamenjajPodrejeneAsync("NarocilaPostavkeLokalno", nameof(NarociloPostavkaLokalno.NarociloLocalID), narociloLocalId, postavke);
    }

    /// <summary>
    /// Ordered by line number, with the local ID breaking ties between equal numbers.
    /// </summary>
    public async Task<List<NarociloPostavkaLokalno>> GetNarociloPostavkeAsync(int narociloLocalId) =>
        await (await DbAsync()).Table<NarociloPostavkaLokalno>().Where(p => p.NarociloLocalID == narociloLocalId)
            .OrderBy(p => p.ZaporednaSt).ThenBy(p => p.LocalID).ToListAsync();

    public Task SaveNarociloPlacilaAsync(int narociloLocalId, List<NarociloPlaciloLokalno> placila)
    {
        // Payments are stamped with the order's local ID for the same reason as the lines above.
        placila.ForEach(p => p.NarociloLocalID = narociloLocalId);
        return ZamenjajPodrejeneAsync("NarocilaPlacilaLokalno", nameof(NarociloPlaciloLokalno.NarociloLocalID), narociloLocalId, placila);
    }

    /// <summary>
    /// Payments of one order, in storage order.
    /// </summary>
    public async Task<List<NarociloPlaciloLokalno>> GetNarociloPlacilaAsync(int narociloLocalId) =>
        await (await DbAsync()).Table<NarociloPlaciloLokalno>().Where(p => p.NarociloLocalID == narociloLocalId).ToListAsync();

    /// <summary>
    /// Oldest first, so unsynchronized orders are handed out in the order they were created.
    /// </summary>
    public async Task<List<NarociloLokalno>> GetPendingNarocilaAsync() =>
        await (await DbAsync()).Table<NarociloLokalno>().Where(n => !n.JeSinhronizirano).OrderBy(n => n.DatumKreiranja).ToListAsync();

    /// <summary>
    /// Newest first; GetAktivnaNarocilaAsync filters this list, so active orders also come newest
    /// first.
    /// </summary>
    public async Task<List<NarociloLokalno>> GetAllNarocilaAsync() =>
        await (await DbAsync()).Table<NarociloLokalno>().OrderByDescending(n => n.DatumKreiranja).ToListAsync();

    // ==================== POS RAČUNI ====================
    public Task<int> SavePosRacunAsync(PosRacunLokalno racun) =>
        ShraniAsync(racun, racun.LocalID, () => racun.LocalID);

    /// <summary>
    /// Receipt lines of one receipt, replaced as a whole.
    /// </summary>
    public Task SavePosRacunPostavkeAsync(int racunLocalId, List<PosRacunPostavkaLokalno> postavke)
    {
        // Each line gets the receipt's local ID, which the replace helper deletes and inserts by.
        postavke.ForEach(p => p.PosRacunLocalID = racunLocalId);
        return ZamenjajPodrejeneAsync("PosRacuniPostavkeLokalno", nameof(PosRacunPostavkaLokalno.PosRacunLocalID), racunLocalId, postavke);
    }

    public Task SavePosRacunPlacilaAsync(int racunLocalId, List<PosRacunPlaciloLokalno> placila)
    {
        // Each payment gets the receipt's local ID for the same reason.
        placila.ForEach(p => p.PosRacunLocalID = racunLocalId);
        return ZamenjajPodrejeneAsync("PosRacuniPlacilaLokalno", nameof(PosRacunPlaciloLokalno.PosRacunLocalID), racunLocalId, placila);
    }

    /// <summary>Računi, izdani od <paramref name="od"/> (vključno) do <paramref name="do"/> (izključno), najnovejši prvi.</summary>
    public async Task<List<PosRacunLokalno>> GetPosRacuniAsync(DateTime? od = null, DateTime? @do = null) =>
        (await VseAsync<PosRacunLokalno>()).Where(r => VObdobju(r.DatumIzdaje, od, @do))
            .OrderByDescending(r => r.DatumIzdaje).ToList();

    /// <summary>
    /// Null when no receipt has this local ID.
    /// </summary>
    public Task<PosRacunLokalno?> GetPosRacunAsync(int localId) => NajdiAsync<PosRacunLokalno>(localId);

    /// <summary>
    /// Finds the local copy by the server receipt ID that UpdatePosRacunSyncAsync stores.
    /// </summary>
    public async Task<PosRacunLokalno?> GetPosRacunByApiIdAsync(int posRacunId) =>
        await (await DbAsync()).Table<PosRacunLokalno>().Where(r => r.PosRacunID == posRacunId).FirstOrDefaultAsync();

    /// <summary>
    /// Oldest issued first, so receipts are handed out for sending in issue order.
    /// </summary>
    public async Task<List<PosRacunLokalno>> GetPendingPosRacuniAsync() =>
        await (await DbAsync()).Table<PosRacunLokalno>().Where(r => !r.JeSinhronizirano).OrderBy(r => r.DatumIzdaje).ToListAsync();

    /// <summary>Zapiše, da je račun na strežniku (ID in številka s strežnika).</summary>
    public async Task UpdatePosRacunSyncAsync(int localId, int posRacunId, string stevilkaRacuna)
    {
        // An unknown local ID is ignored.
        var racun = await GetPosRacunAsync(localId);
        if (racun == null) return;
        racun.PosRacunID = posRacunId;
        racun.StevilkaRacuna = stevilkaRacuna;
        // Sets the flag that GetPendingPosRacuniAsync checks, so the receipt leaves the pending
        // list.
        racun.JeSinhronizirano = true;
        racun.DatumSpremembe = DateTime.Now;
        await (await DbAsync()).UpdateAsync(racun);
    }

    // Številčenje računov

    /// <summary>
    /// Naslednja številka računa poslovalnice in blagajne v tekočem letu: "{poslovalnica}-{blagajna}-{LL}-{zaporedna}",
    /// zaporedna je zadnji del (FURS številka jo prebere od tam) in se vsako leto začne z 1.
    /// </summary>
    public async Task<string> GetNextStevilkaRacunaAsync(int poslovalnicaId, int blagajnaId)
    {
        // Two-digit year; a year ending in 07 gives 7, printed as 07. It is also part of the
        // counter's key, so each year runs its own sequence.
        var leto = DateTime.Now.Year % 100;
        // Filled inside the transaction callback and read after it completes.
        var zaporedna = 0;
        // Reading, incrementing and saving the counter run as one transaction on the connection.
        await (await DbAsync()).RunInTransactionAsync(c =>
        {
            // A missing counter comes back as a new row with Zaporedna 0, so the first receipt of
            // a year gets 1.
            var st = NajdiStevilcenje(c, poslovalnicaId, blagajnaId, leto);
            zaporedna = st.Zaporedna + 1;
            st.Zaporedna = zaporedna;
            ShraniStevilcenje(c, st);
        });
        // Trace: business unit 3, till 1 and a stored counter of 41 give 42 and "3-1-07-000042".
        // D6 pads to six digits; larger values just print with more digits.
        return $"{poslovalnicaId}-{blagajnaId}-{leto:D2}-{zaporedna:D6}";
    }

    /// <summary>Nastavi zadnjo uporabljeno zaporedno številko v letu; naslednji račun nadaljuje od nje.</summary>
    public async Task NastaviStevilcenjeRacunaAsync(int poslovalnicaId, int blagajnaId, int leto, int zadnjaZaporedna) =>
        await (await DbAsync()).RunInTransactionAsync(c =>
        {
            // The full year is reduced to two digits so the row matches the key used by
            // GetNextStevilkaRacunaAsync; setting 100 makes the next receipt 101.
            var st = NajdiStevilcenje(c, poslovalnicaId, blagajnaId, leto % 100);
            // Overwrites the counter whatever it held, including with a lower value.
            st.Zaporedna = zadnjaZaporedna;
            ShraniStevilcenje(c, st);
        });

    /// <summary>
    /// Runs on the synchronous connection inside the callers' transactions. A counter that is not
    /// found comes back as an unsaved row whose ID stays 0 until ShraniStevilcenje inserts it.
    /// </summary>
    private static Stevilcenje NajdiStevilcenje(SQLiteConnection c, int poslovalnicaId, int blagajnaId, int leto) =>
        c.Table<Stevilcenje>().FirstOrDefault(s => s.PoslovalnicaID == poslovalnicaId && s.BlagajnaID == blagajnaId && s.Leto == leto)
        ?? new Stevilcenje { PoslovalnicaID = poslovalnicaId, BlagajnaID = blagajnaId, Leto = leto };

    private static void ShraniStevilcenje(SQLiteConnection c, Stevilcenje st)
    {
        // ID 0 means the counter came from NajdiStevilcenje's fallback and has to be inserted.
        if (st.ID == 0) c.Insert(st);
        else c.Update(st);
    }

    // Branje postavk in plačil
    public async Task<List<PosRacunPostavkaLokalno>> GetPosRacunPostavkeAsync(int racunLocalId) =>
        await (await DbAsync()).Table<PosRacunPostavkaLokalno>().Where(p => p.PosRacunLocalID == racunLocalId)
            .OrderBy(p => p.ZaporednaSt).ToListAsync();

    /// <summary>
    /// Payments of one receipt, in storage order.
    /// </summary>
    public async Task<List<PosRacunPlaciloLokalno>> GetPosRacunPlacilaAsync(int racunLocalId) =>
        await (await DbAsync()).Table<PosRacunPlaciloLokalno>().Where(p => p.PosRacunLocalID == racunLocalId).ToListAsync();

    // ==================== MENJALNINA ====================
    public Task SaveMenjalninaAsync(Menjalnina menjalnina) => ShraniAsync(menjalnina, menjalnina.ID, () => menjalnina.ID);

    /// <summary>
    /// Exchange records in the half-open date range, newest first.
    /// </summary>
    public async Task<List<Menjalnina>> GetMenjalnineAsync(DateTime? od = null, DateTime? @do = null) =>
        (await VseAsync<Menjalnina>()).Where(m => VObdobju(m.Datum, od, @do)).OrderByDescending(m => m.Datum).ToList();

    /// <summary>
    /// Confirms an exchange record and stamps the confirmation time.
    /// </summary>
    public async Task PotrdiMenjalninoAsync(int menjalninaId)
    {
        var menjalnina = await NajdiAsync<Menjalnina>(menjalninaId);
        // An unknown ID is ignored.
        if (menjalnina == null) return;
        menjalnina.Status = "Potrjeno";
        menjalnina.DatumPotrditve = DateTime.Now;
        await (await DbAsync()).UpdateAsync(menjalnina);
    }

    // ==================== ZALOGA ====================
    public Task SaveZalogaAsync(List<ZalogaLokalno> zaloga) => ZamenjajVseAsync(zaloga);

    /// <summary>
    /// The warehouse filter is optional; null returns stock of every warehouse, sorted by article
    /// name.
    /// </summary>
    public async Task<List<ZalogaLokalno>> GetZalogaAsync(int? skladisceId = null) =>
        (await VseAsync<ZalogaLokalno>()).Where(z => skladisceId == null || z.SkladisceID == skladisceId)
            .OrderBy(z => z.ArtikelNaziv).ToList();

    // ==================== NABAVNI ARTIKLI ====================
    public Task SaveNabavneArtikleAsync(List<NabavniArtikelCache> artikli) => UpsertAsync(artikli);

    /// <summary>
    /// Null when the purchase article is not cached.
    /// </summary>
    public Task<NabavniArtikelCache?> GetNabavniArtikelAsync(int artikelId) => NajdiAsync<NabavniArtikelCache>(artikelId);

    /// <summary>
    /// All purchase articles, sorted by name.
    /// </summary>
    public async Task<List<NabavniArtikelCache>> GetAllNabavneArtikleAsync() =>
        (await VseAsync<NabavniArtikelCache>()).OrderBy(a => a.Naziv).ToList();

    // ==================== OPOMBE (PREDLOGE) ====================
    public Task SaveOpombeAsync(List<OpombaPredloga> opombe) => ZamenjajVseAsync(opombe);

    /// <summary>Aktivne predloge kategorije (in tiste brez kategorije, ki veljajo za vse); brez kategorije vse.</summary>
    public async Task<List<OpombaPredloga>> GetOpombeAsync(string? kategorija = null) =>
        (await VseAsync<OpombaPredloga>())
            .Where(o => o.Aktivno && (kategorija == null || o.Kategorija == null || o.Kategorija == kategorija))
            .OrderBy(o => o.VrstniRed).ThenBy(o => o.Naziv).ToList();

    /// <summary>
    /// Adds one template next to the downloaded ones; the next SaveOpombeAsync replaces the whole
    /// table.
    /// </summary>
    public async Task AddOpomboAsync(OpombaPredloga opomba) => await (await DbAsync()).InsertAsync(opomba);

    /// <summary>
    /// Deletes a template by its ID.
    /// </summary>
    public async Task DeleteOpomboAsync(int id) => await (await DbAsync()).DeleteAsync<OpombaPredloga>(id);

    // ==================== POROČILA / ZAKLJUČKI BLAGAJNE ====================
    public Task<int> SaveZakljucekAsync(ZakljucekBlagajneLokalno zakljucek) =>
        ShraniAsync(zakljucek, zakljucek.LocalID, () => zakljucek.LocalID);

    /// <summary>
    /// Stores the VAT breakdown of one closing.
    /// </summary>
    public Task SaveZakljucekDDVAsync(int zakljucekLocalId, ZakljucekDDVSpecLokalno ddv)
    {
        ddv.ZakljucekLocalID = zakljucekLocalId;
        // Wrapped in a one-element array so the shared replace helper removes any earlier
        // breakdown of this closing; the closing therefore keeps a single row, which
        // GetZakljucekDDVAsync reads.
        return ZamenjajPodrejeneAsync("ZakljuckiDDVSpecLokalno", nameof(ZakljucekDDVSpecLokalno.ZakljucekLocalID), zakljucekLocalId, new[] { ddv });
    }

    public Task SaveZakljucekNacinePlacilAsync(int zakljucekLocalId, List<ZakljucekNaciniPlacilLokalno> nacini)
    {
        // Each row gets the closing's local ID, which the replace helper deletes and inserts by.
        nacini.ForEach(n => n.ZakljucekLocalID = zakljucekLocalId);
        return ZamenjajPodrejeneAsync("ZakljuckiNaciniPlacilLokalno", nameof(ZakljucekNaciniPlacilLokalno.ZakljucekLocalID), zakljucekLocalId, nacini);
    }

    public Task SaveZakljucekNatakarjeAsync(int zakljucekLocalId, List<ZakljucekNatakarjiLokalno> natakarji)
    {
        // Each row gets the closing's local ID for the same reason.
        natakarji.ForEach(n => n.ZakljucekLocalID = zakljucekLocalId);
        return ZamenjajPodrejeneAsync("ZakljuckiNatakarjiLokalno", nameof(ZakljucekNatakarjiLokalno.ZakljucekLocalID), zakljucekLocalId, natakarji);
    }

    /// <summary>Zaključki od <paramref name="od"/> (vključno) do <paramref name="do"/> (izključno), najnovejši prvi.</summary>
    public async Task<List<ZakljucekBlagajneLokalno>> GetZakljuckiAsync(DateTime? od = null, DateTime? @do = null) =>
        (await VseAsync<ZakljucekBlagajneLokalno>()).Where(z => VObdobju(z.DatumZakljucka, od, @do))
            .OrderByDescending(z => z.DatumZakljucka).ThenByDescending(z => z.LocalID).ToList();

    /// <summary>
    /// Null when no closing has this local ID.
    /// </summary>
    public Task<ZakljucekBlagajneLokalno?> GetZakljucekAsync(int localId) => NajdiAsync<ZakljucekBlagajneLokalno>(localId);

    /// <summary>
    /// The first VAT row of the closing, or null.
    /// </summary>
    public async Task<ZakljucekDDVSpecLokalno?> GetZakljucekDDVAsync(int zakljucekLocalId) =>
        await (await DbAsync()).Table<ZakljucekDDVSpecLokalno>().Where(d => d.ZakljucekLocalID == zakljucekLocalId).FirstOrDefaultAsync();

    /// <summary>
    /// Payment-method totals of one closing.
    /// </summary>
    public async Task<List<ZakljucekNaciniPlacilLokalno>> GetZakljucekNacinePlacilAsync(int zakljucekLocalId) =>
        await (await DbAsync()).Table<ZakljucekNaciniPlacilLokalno>().Where(n => n.ZakljucekLocalID == zakljucekLocalId).ToListAsync();

    /// <summary>
    /// Per-waiter totals of one closing.
    /// </summary>
    public async Task<List<ZakljucekNatakarjiLokalno>> GetZakljucekNatakarjeAsync(int zakljucekLocalId) =>
        await (await DbAsync()).Table<ZakljucekNatakarjiLokalno>().Where(n => n.ZakljucekLocalID == zakljucekLocalId).ToListAsync();

    /// <summary>
    /// Oldest closing first, so unsynchronized closings are handed out in the order they were made.
    /// </summary>
    public async Task<List<ZakljucekBlagajneLokalno>> GetPendingZakljuckiAsync() =>
        await (await DbAsync()).Table<ZakljucekBlagajneLokalno>().Where(z => !z.JeSinhronizirano).OrderBy(z => z.DatumZakljucka).ToListAsync();

    /// <summary>
    /// Highest sequence number for this business unit and till plus one, across all stored closings
    /// rather than per year. With no closings DefaultIfEmpty gives 0 and the result is 1; with 1, 2
    /// and 5 stored it is 6.
    /// </summary>
    public async Task<int> GetNextZaporednaStevilkaZakljuckaAsync(int poslovalnicaId, int blagajnaId) =>
        (await (await DbAsync()).Table<ZakljucekBlagajneLokalno>()
            .Where(z => z.PoslovalnicaID == poslovalnicaId && z.BlagajnaID == blagajnaId).ToListAsync())
        .Select(z => z.ZaporednaStevilka).DefaultIfEmpty(0).Max() + 1;

    // ==================== INDUSTRIJA - SKLADIŠČA, ENOTE MERE ====================
    public Task SaveSkladiscaAsync(List<SkladisceCache> skladisca) => UpsertAsync(skladisca);
    /// <summary>
    /// These lists are upserted by key, so rows missing from a later download stay in the cache;
    /// the reads return every cached row unsorted.
    /// </summary>
    public Task<List<SkladisceCache>> GetSkladiscaAsync() => VseAsync<SkladisceCache>();
    public Task SaveEnoteMereAsync(List<EnotaMereCache> enote) => UpsertAsync(enote);
    public Task<List<EnotaMereCache>> GetEnoteMereAsync() => VseAsync<EnotaMereCache>();

    // ==================== INDUSTRIJA - CENOVNE SKUPINE ====================
    public Task SaveSkupineNabavneAsync(List<SkupinaNabavnaCache> skupine) => UpsertAsync(skupine);
    /// <summary>
    /// Same upsert-and-read-all pattern for purchase groups and price groups.
    /// </summary>
    public Task<List<SkupinaNabavnaCache>> GetSkupineNabavneAsync() => VseAsync<SkupinaNabavnaCache>();
    public Task SaveCenovneSkupineAsync(List<CenovnaSkupinaCache> skupine) => UpsertAsync(skupine);
    public Task<List<CenovnaSkupinaCache>> GetCenovneSkupineAsync() => VseAsync<CenovnaSkupinaCache>();

    // ==================== INDUSTRIJA - DOBAVITELJI ====================
    public Task SaveDobaviteljiAsync(List<DobaviteljCache> dobavitelji) => UpsertAsync(dobavitelji);
    /// <summary>
    /// Suppliers follow the same upsert-and-read-all pattern.
    /// </summary>
    public Task<List<DobaviteljCache>> GetDobaviteljiAsync() => VseAsync<DobaviteljCache>();

    // ==================== INDUSTRIJA - UPORABNIKI ====================
    public Task SaveUporabnikiAsync(List<UporabnikCache> uporabniki) => UpsertAsync(uporabniki);
    /// <summary>
    /// Users follow the same upsert-and-read-all pattern.
    /// </summary>
    public Task<List<UporabnikCache>> GetUporabnikiAsync() => VseAsync<UporabnikCache>();

    // ==================== INDUSTRIJA - POSLOVALNICE ====================
    public Task SavePoslovalniceAsync(List<PoslovalnicaCache> poslovalnice) => UpsertAsync(poslovalnice);
    /// <summary>
    /// Business units follow the same upsert-and-read-all pattern.
    /// </summary>
    public Task<List<PoslovalnicaCache>> GetPoslovalniceAsync() => VseAsync<PoslovalnicaCache>();

    // ==================== ARTIKEL - PROIZVODNA MESTA (IZDELAVA) ====================
    public Task SaveArtikelProizvodnaMestaAsync(List<ArtikelProizvodnoMestoCache> povezave) => ZamenjajVseAsync(povezave);

    /// <summary>
    /// All article-to-production-place links; the save replaces the whole table, so links removed
    /// on the server disappear here too.
    /// </summary>
    public Task<List<ArtikelProizvodnoMestoCache>> GetArtikelProizvodnaMestaAsync() => VseAsync<ArtikelProizvodnoMestoCache>();

    /// <summary>
    /// Articles made at one production place, in storage order.
    /// </summary>
    public async Task<List<ArtikelProizvodnoMestoCache>> GetArtikliZaProizvodnoMestoAsync(int proizvodnoMestoId) =>
        await (await DbAsync()).Table<ArtikelProizvodnoMestoCache>().Where(p => p.ProizvodnoMestoID == proizvodnoMestoId).ToListAsync();

    /// <summary>
    /// The default production place for the article comes first, then the rest by VrstniRed.
    /// </summary>
    public async Task<List<ArtikelProizvodnoMestoCache>> GetProizvodnaMestaZaArtikelAsync(int artikelId) =>
        (await (await DbAsync()).Table<ArtikelProizvodnoMestoCache>().Where(p => p.ArtikelID == artikelId).ToListAsync())
            .OrderByDescending(p => p.JePrivzeto).ThenBy(p => p.VrstniRed).ToList();

    // ==================== CIST ====================
    public async Task ClearAllDataAsync() =>
        await (await DbAsync()).RunInTransactionAsync(c =>
        {
            // Every table except login and device settings is emptied in one transaction, the
            // session table included; GetMapping turns each listed type into the table mapping
            // that DeleteAll needs.
            foreach (var tabela in Tabele.Except(new[] { typeof(PrijavaInfo), typeof(Nastavitev) })) // prijava in nastavitve naprave ostanejo
                c.DeleteAll(c.GetMapping(tabela));
        });
}

/*
 * Declares the asynchronous contract for the app's local database. It covers two kinds of data.
 * The first is reference data cached in bulk by Save methods that take lists: production places,
 * printers, articles, barcodes, payment methods, customers, registers, staff, categories, price
 * lists, happy hours, stock, warehouses and similar. The second is records created at the
 * register: offline transactions, orders, POS receipts and register closures. These are addressed
 * by local int ids and offer pending lists and sync-update methods. Every member returns a Task,
 * so callers must await each operation.
 */
using LorlaNex.Models.LocalCache;

namespace LorlaNex.Services
{
    /// <summary>
    /// Single-record lookups return a nullable type, so null stands for no match. List queries
    /// return a List instead.
    /// </summary>
    public interface ILocalDbService
    {
        Task InitializeAsync();

        // ==================== PROIZVODNA MESTA ====================
        Task SaveProizvodnaMestaAsync(List<ProizvodnoMestoCache> mesta);
        Task<List<ProizvodnoMestoCache>> GetProizvodnaMestaAsync();
        /// <summary>
        /// Returns null when no production place has this id; the full set comes from
        /// GetProizvodnaMestaAsync.
        /// </summary>
        Task<ProizvodnoMestoCache?> GetProizvodnoMestoByIdAsync(int id);

        // ==================== TISKALNIKI ====================
        Task SaveTiskalnikiAsync(List<TiskalnikCache> tiskalniki);
        Task<List<TiskalnikCache>> GetTiskalnikiAsync();
        /// <summary>
        /// A filtered counterpart of GetTiskalnikiAsync. Which printers count as active is decided
        /// by the implementation.
        /// </summary>
        Task<List<TiskalnikCache>> GetAktivneTiskalnikeAsync();

        // ==================== PROIZVODNA MESTA - TISKALNIKI (M:N) ====================
        Task SaveProizvodnoMestoTiskalnikAsync(int proizvodnoMestoId, int tiskalnikId, bool jePrivzet = false);
        /// <summary>
        /// Deletion takes one id rather than the place and printer pair passed to
        /// SaveProizvodnoMestoTiskalnikAsync.
        /// </summary>
        Task DeleteProizvodnoMestoTiskalnikAsync(int id);
        Task<List<ProizvodnoMestoTiskalnikCache>> GetProizvodnaMestaTiskalnikiAsync();
        /// <summary>
        /// The two queries below read the many-to-many link from opposite sides: printers for a
        /// place, and places for a printer.
        /// </summary>
        Task<List<TiskalnikCache>> GetTiskalnikiZaProizvodnoMestoAsync(int proizvodnoMestoId);
        Task<List<ProizvodnoMestoCache>> GetProizvodnaMestaZaTiskalnikAsync(int tiskalnikId);

        // ==================== ARTIKLI ====================
        Task SaveArtikliAsync(List<ArtikelCache> artikli);
        Task<List<ArtikelCache>> GetArtikliAsync();
        /// <summary>
        /// Articles can be found by EAN string or by numeric id. Barcodes also have their own EAN
        /// lookup in GetCrtnaKodaByEanAsync.
        /// </summary>
        Task<ArtikelCache?> GetArtikelByEanAsync(string ean);
        Task<ArtikelCache?> GetArtikelByIdAsync(int artikelId);
        Task<List<ArtikelCache>> SearchArtikliAsync(string searchText);

        // ==================== ČRTNE KODE ====================
        Task SaveCrtneKodeAsync(List<CrtnaKodaCache> kode);
        /// <summary>
        /// The result is nullable, so an unknown EAN gives null.
        /// </summary>
        Task<CrtnaKodaCache?> GetCrtnaKodaByEanAsync(string ean);

        // ==================== NAČINI PLAČIL ====================
        Task SaveNaciniPlacilAsync(List<NacinPlacilaCache> nacini);
        Task<List<NacinPlacilaCache>> GetNaciniPlacilAsync();

        // ==================== STRANKE ====================
        Task SaveStrankeAsync(List<StrankaCache> stranke);
        Task<List<StrankaCache>> SearchStrankeAsync(string searchText);
        /// <summary>
        /// Customers have no get-all method here. They are reached by search text or by id.
        /// </summary>
        Task<StrankaCache?> GetStrankaByIdAsync(int strankaId);

        // ==================== BLAGAJNE ====================
        Task SaveBlagajneAsync(List<BlagajnaCache> blagajne);
        Task<List<BlagajnaCache>> GetBlagajneAsync();

        // ==================== OFFLINE TRANSAKCIJE ====================
        Task SaveOfflineTransakcijoAsync(OfflineTransakcija transakcija);
        Task<List<OfflineTransakcija>> GetPendingTransakcijeAsync();
        /// <summary>
        /// Offline transactions are addressed by localId. Status is a free string, and the error
        /// text is optional and defaults to null.
        /// </summary>
        Task UpdateTransakcijaStatusAsync(int localId, string status, string? error = null);
        Task DeleteTransakcijaAsync(int localId);
        /// <summary>
        /// Returns only a count, so callers can show the pending total without loading the list.
        /// </summary>
        Task<int> GetPendingTransakcijeCountAsync();

        // ==================== PRIJAVA ====================
        Task SaveSessionAsync(SessionInfo session);
        /// <summary>
        /// Takes no key, so callers see at most one stored session, or null.
        /// </summary>
        Task<SessionInfo?> GetSessionAsync();
        Task ClearSessionAsync();

        // ==================== NASTAVITVE ====================
        Task SaveNastavitevAsync(string kljuc, string vrednost, string? opis = null);
        /// <summary>
        /// Settings are keyed by string. The second argument is named as a default value, but the
        /// result stays nullable, so callers must still handle null.
        /// </summary>
        Task<string?> GetNastavitevAsync(string kljuc, string? privzetaVrednost = null);
        /// <summary>
        /// The result maps key to value only. The optional description passed to
        /// SaveNastavitevAsync is not part of this type.
        /// </summary>
        Task<Dictionary<string, string>> GetAllNastavitveAsync();
        Task DeleteNastavitevAsync(string kljuc);

        // ==================== PRIJAVA ====================
        Task SavePrijavaAsync(PrijavaInfo prijava);
        /// <summary>
        /// Like the session, the login record is read without a key and may be null.
        /// </summary>
        Task<PrijavaInfo?> GetPrijavaAsync();
        Task ClearPrijavaAsync();
        /// <summary>
        /// Replaces the branch and register id together with their display names in one call.
        /// </summary>
        Task UpdatePoslovalnicaBlagajnaAsync(int poslovalnicaId, string poslovalnicaNaziv, 
            int blagajnaId, string blagajnaNaziv);

        // ==================== SYNC LOG ====================
        Task LogSyncAsync(string tipEntitete, int? stevilo, bool uspeh, string? sporocilo = null);

        // ==================== PROSTORI ====================
        Task<List<Prostor>> GetProstoriAsync(int poslovalnicaId);
        /// <summary>
        /// Rooms are saved and updated as whole objects but deleted by id. GetProstoriAsync filters
        /// them by branch id.
        /// </summary>
        Task SaveProstorAsync(Prostor prostor);
        Task UpdateProstorAsync(Prostor prostor);
        Task DeleteProstorAsync(int prostorId);

        // ==================== MIZE ====================
        Task<List<Miza>> GetMizeAsync(int prostorId);
        /// <summary>
        /// GetMizeAsync filters tables by room id, while this method takes a branch id.
        /// </summary>
        Task<List<Miza>> GetAllMizeAsync(int poslovalnicaId);
        Task SaveMizaAsync(Miza miza);
        Task UpdateMizaAsync(Miza miza);
        Task DeleteMizaAsync(int mizaId);
        /// <summary>
        /// Changes only the table's status string, without passing a whole Miza object.
        /// </summary>
        Task UpdateMizaStatusAsync(int mizaId, string status);

        // ==================== DELAVCI ====================
        Task SaveDelavciAsync(List<DelavecCache> delavci);
        /// <summary>
        /// Finds a worker by PIN and returns null when none matches.
        /// </summary>
        Task<DelavecCache?> GetDelavecByPinAsync(string pin);
        Task<List<DelavecCache>> GetDelavciByVlogaAsync(string vloga);
        Task<List<DelavecCache>> GetAllDelavciAsync();

        // ==================== KATEGORIJE ====================
        Task SaveKategorijeAsync(List<SkupinaArtiklovProdajnaCache> kategorije);
        Task<List<SkupinaArtiklovProdajnaCache>> GetKategorijeAsync();
        /// <summary>
        /// Main categories and the subcategories of a given parentId are separate queries over the
        /// same cached type.
        /// </summary>
        Task<List<SkupinaArtiklovProdajnaCache>> GetGlavneKategorijeAsync();
        Task<List<SkupinaArtiklovProdajnaCache>> GetPodkategorijeAsync(int parentId);

        // ==================== CENIKI ====================
        Task SaveCenikiAsync(List<CenikCache> ceniki);
        /// <summary>
        /// Returns a non-nullable decimal, so a missing price cannot be reported as null. The
        /// price-group and customer ids are optional and default to null.
        /// </summary>
        Task<decimal> GetCenaAsync(int artikelId, int? cenovnaSkupinaId = null, int? strankaId = null);

        // ==================== HAPPY HOUR ====================
        Task SaveHappyHourAsync(List<HappyHourCache> happyHours, List<HappyHourArtikelCache> artikli, List<HappyHourBlagajnaCache> blagajne);
        /// <summary>
        /// Takes no arguments and may return null.
        /// </summary>
        Task<HappyHourCache?> GetTrenutniHappyHourAsync();
        /// <summary>
        /// The articles and registers below are queried by the id of one happy hour.
        /// </summary>
        Task<List<HappyHourArtikelCache>> GetHappyHourArtikliAsync(int happyHourId);
        Task<List<HappyHourBlagajnaCache>> GetHappyHourBlagajneAsync(int happyHourId);

        // ==================== NAROČILA ====================
		Task<int> SaveNarociloAsync(NarociloLokalno narocilo);
        /// <summary>
        /// Orders carry a local int id, which most methods here take. They also carry a server-side
        /// id, which GetNarociloByApiIdAsync looks up and UpdateNarociloSyncAsync records.
        /// </summary>
        Task<List<NarociloLokalno>> GetAktivnaNarocilaAsync();
        Task<NarociloLokalno?> GetNarociloAsync(int localId);
        Task<NarociloLokalno?> GetNarociloByApiIdAsync(int apiId);
        Task UpdateNarociloStatusAsync(int localId, string status);
        /// <summary>
        /// Records the server's order id and order number against a local order. The status change
        /// is optional.
        /// </summary>
        Task UpdateNarociloSyncAsync(int localId, int narociloId, string stevilkaNarocila, string? status = null);
        /// <summary>
        /// Line items and payments are stored per order as lists under narociloLocalId.
        /// </summary>
        Task SaveNarociloPostavkeAsync(int narociloLocalId, List<NarociloPostavkaLokalno> postavke);
        Task<List<NarociloPostavkaLokalno>> GetNarociloPostavkeAsync(int narociloLocalId);
        Task SaveNarociloPlacilaAsync(int narociloLocalId, List<NarociloPlaciloLokalno> placila);
        Task<List<NarociloPlaciloLokalno>> GetNarociloPlacilaAsync(int narociloLocalId);

        // Pending za sync
        Task<List<NarociloLokalno>> GetPendingNarocilaAsync();
        /// <summary>
        /// GetPendingNarocilaAsync returns only orders awaiting sync, while this method returns
        /// every order.
        /// </summary>
        Task<List<NarociloLokalno>> GetAllNarocilaAsync();

        // ==================== POS RAČUNI ====================
        Task<int> SavePosRacunAsync(PosRacunLokalno racun);
        Task SavePosRacunPostavkeAsync(int racunLocalId, List<PosRacunPostavkaLokalno> postavke);
        Task SavePosRacunPlacilaAsync(int racunLocalId, List<PosRacunPlaciloLokalno> placila);
        Task<List<PosRacunLokalno>> GetPosRacuniAsync(DateTime? od = null, DateTime? @do = null);
        Task<PosRacunLokalno?> GetPosRacunAsync(int localId);
        Task<PosRacunLokalno?> GetPosRacunByApiIdAsync(int posRacunId);
        Task<List<PosRacunLokalno>> GetPendingPosRacuniAsync();
        /// <summary>
        /// Unlike UpdateNarociloSyncAsync, this method takes no status. It stores the server
        /// receipt id and receipt number.
        /// </summary>
        Task UpdatePosRacunSyncAsync(int localId, int posRacunId, string stevilkaRacuna);
        
        // Številčenje računov
        Task<string> GetNextStevilkaRacunaAsync(int poslovalnicaId, int blagajnaId);
        /// <summary>
        /// Sets the year and the last sequence number used for a branch and register pair.
        /// GetNextStevilkaRacunaAsync returns the next receipt number for the same pair as a
        /// string.
        /// </summary>
        Task NastaviStevilcenjeRacunaAsync(int poslovalnicaId, int blagajnaId, int leto, int zadnjaZaporedna);
        
        // Čitanje postavk in plačil
        Task<List<PosRacunPostavkaLokalno>> GetPosRacunPostavkeAsync(int racunLocalId);
        /// <summary>
        /// Items and payments are read back by the local receipt id they were saved under.
        /// </summary>
        Task<List<PosRacunPlaciloLokalno>> GetPosRacunPlacilaAsync(int racunLocalId);

        // ==================== MENJALNINA ====================
        Task SaveMenjalninaAsync(Menjalnina menjalnina);
        Task<List<Menjalnina>> GetMenjalnineAsync(DateTime? od = null, DateTime? @do = null);
        /// <summary>
        /// Confirms a single cash-change record by its id.
        /// </summary>
        Task PotrdiMenjalninoAsync(int menjalninaId);

        // ==================== ZALOGA ====================
        Task SaveZalogaAsync(List<ZalogaLokalno> zaloga);
        /// <summary>
        /// The warehouse filter is optional and defaults to null.
        /// </summary>
        Task<List<ZalogaLokalno>> GetZalogaAsync(int? skladisceId = null);

        // ==================== NABAVNI ARTIKLI ====================
        Task SaveNabavneArtikleAsync(List<NabavniArtikelCache> artikli);
        Task<NabavniArtikelCache?> GetNabavniArtikelAsync(int artikelId);
        Task<List<NabavniArtikelCache>> GetAllNabavneArtikleAsync();

        // ==================== OPOMBE (PREDLOGE) ====================
        Task SaveOpombeAsync(List<OpombaPredloga> opombe);
        /// <summary>
        /// The category filter is optional. AddOpomboAsync adds one template, and SaveOpombeAsync
        /// takes a whole list.
        /// </summary>
        Task<List<OpombaPredloga>> GetOpombeAsync(string? kategorija = null);
        Task AddOpomboAsync(OpombaPredloga opomba);
        Task DeleteOpomboAsync(int id);

        // ==================== POROČILA / ZAKLJUCKI BLAGAJNE ====================
        Task<int> SaveZakljucekAsync(ZakljucekBlagajneLokalno zakljucek);
        /// <summary>
        /// SaveZakljucekAsync returns an int, and the VAT summary, payment methods and waiters are
        /// then stored under zakljucekLocalId. The VAT summary is one object per closure and the
        /// others are lists.
        /// </summary>
        Task SaveZakljucekDDVAsync(int zakljucekLocalId, ZakljucekDDVSpecLokalno ddv);
        Task SaveZakljucekNacinePlacilAsync(int zakljucekLocalId, List<ZakljucekNaciniPlacilLokalno> nacini);
        Task SaveZakljucekNatakarjeAsync(int zakljucekLocalId, List<ZakljucekNatakarjiLokalno> natakarji);
        Task<List<ZakljucekBlagajneLokalno>> GetZakljuckiAsync(DateTime? od = null, DateTime? @do = null);
        Task<ZakljucekBlagajneLokalno?> GetZakljucekAsync(int localId);
        Task<ZakljucekDDVSpecLokalno?> GetZakljucekDDVAsync(int zakljucekLocalId);
        Task<List<ZakljucekNaciniPlacilLokalno>> GetZakljucekNacinePlacilAsync(int zakljucekLocalId);
        Task<List<ZakljucekNatakarjiLokalno>> GetZakljucekNatakarjeAsync(int zakljucekLocalId);
        Task<List<ZakljucekBlagajneLokalno>> GetPendingZakljuckiAsync();
        /// <summary>
        /// Returns an int sequence number scoped to a branch and register pair.
        /// </summary>
        Task<int> GetNextZaporednaStevilkaZakljuckaAsync(int poslovalnicaId, int blagajnaId);

        // ==================== INDUSTRIJA - SKLADIŠČA, ENOTE MERE ====================
        Task SaveSkladiscaAsync(List<SkladisceCache> skladisca);
        /// <summary>
        /// Warehouses, units, groups, suppliers, users and branches each follow the same pattern: a
        /// bulk Save that takes a list and a Get that returns the full list.
        /// </summary>
        Task<List<SkladisceCache>> GetSkladiscaAsync();
        Task SaveEnoteMereAsync(List<EnotaMereCache> enote);
        Task<List<EnotaMereCache>> GetEnoteMereAsync();

        // ==================== INDUSTRIJA - CENOVNE SKUPINE ====================
        Task SaveSkupineNabavneAsync(List<SkupinaNabavnaCache> skupine);
        Task<List<SkupinaNabavnaCache>> GetSkupineNabavneAsync();
        Task SaveCenovneSkupineAsync(List<CenovnaSkupinaCache> skupine);
        Task<List<CenovnaSkupinaCache>> GetCenovneSkupineAsync();

        // ==================== INDUSTRIJA - DOBAVITELJI ====================
        Task SaveDobaviteljiAsync(List<DobaviteljCache> dobavitelji);
        Task<List<DobaviteljCache>> GetDobaviteljiAsync();

        // ==================== INDUSTRIJA - UPORABNIKI ====================
        Task SaveUporabnikiAsync(List<UporabnikCache> uporabniki);
        Task<List<UporabnikCache>> GetUporabnikiAsync();

        // ==================== INDUSTRIJA - POSLOVALNICE ====================
        Task SavePoslovalniceAsync(List<PoslovalnicaCache> poslovalnice);
        Task<List<PoslovalnicaCache>> GetPoslovalniceAsync();

        // ==================== ARTIKEL - PROIZVODNA MESTA (IZDELAVA) ====================
        Task SaveArtikelProizvodnaMestaAsync(List<ArtikelProizvodnoMestoCache> povezave);
        /// <summary>
        /// These methods link articles to production places. Besides the full list, the table can
        /// be read for one place or for one article.
        /// </summary>
        Task<List<ArtikelProizvodnoMestoCache>> GetArtikelProizvodnaMestaAsync();
        Task<List<ArtikelProizvodnoMestoCache>> GetArtikliZaProizvodnoMestoAsync(int proizvodnoMestoId);
        Task<List<ArtikelProizvodnoMestoCache>> GetProizvodnaMestaZaArtikelAsync(int artikelId);

        // ==================== CIST ====================
        Task ClearAllDataAsync();
    }
}

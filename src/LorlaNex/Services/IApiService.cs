/*
 * Declares the client contract for calling the server, with one set of configuration calls
 * followed by request methods grouped under headings such as Artikli, Blagajne, Računi, Naročila,
 * Zaloga and FURS. Most methods return a Task of ApiResponse<T>, a wrapper around the typed
 * payload. LogoutAsync and every Delete method return a bare Task, and CheckConnectionAsync
 * returns a plain bool. SetBaseUrl and SetAuthToken are synchronous setters for client state that
 * the request methods share. The interface itself does not enforce any order between these
 * setters, InitializeAsync and the request methods. Many read methods take nullable filters that
 * default to null.
 */
using System.Text.Json;
using LorlaNex.Models.LocalCache;

namespace LorlaNex.Services;

public interface IApiService
{
    // Inicializacija
    Task InitializeAsync();
    
    // Nastavi URL strežnika
    void SetBaseUrl(string url);
    
    // Nastavi avtentifikacijski token
    void SetAuthToken(string token);
    
    // Avtentifikacija
    Task<ApiResponse<LoginResponse>> LoginAsync(string email, string password, int? poslovalnicaId = null);
    /// <summary>
    /// Registration takes one request object, while LoginAsync takes separate email, password and
    /// optional poslovalnicaId arguments.
    /// </summary>
    Task<ApiResponse<RegisterResponse>> RegisterAsync(RegisterRequest request);
    /// <summary>
    /// The caller passes the refresh token string in explicitly, and the result comes back as a
    /// TokenRefreshResponse.
    /// </summary>
    Task<ApiResponse<TokenRefreshResponse>> RefreshTokenAsync(string refreshToken);
    Task<ApiResponse<UporabnikInfo>> GetCurrentUserAsync();
    /// <summary>
    /// Returns a bare Task, so a caller has no ApiResponse to inspect after logout.
    /// </summary>
    Task LogoutAsync();

    // Artikli
    Task<ApiResponse<List<ArtikelDTO>>> GetArtikliAsync(string? iskalniNiz = null);
    Task<ApiResponse<ArtikelDTO>> GetArtikelAsync(int id);
    Task<ApiResponse<ArtikelDTO>> CreateArtikelAsync(CreateArtikelDto artikel);
    Task<ApiResponse<ArtikelDTO>> UpdateArtikelAsync(int id, UpdateArtikelDto artikel);
    /// <summary>
    /// Unlike create and update, delete returns no ApiResponse, so no payload or wrapped status
    /// reaches the caller.
    /// </summary>
    Task DeleteArtikelAsync(int id);
    /// <summary>
    /// Takes a structured IskanjeArtiklovDto, whereas GetArtikliAsync filters only by one optional
    /// string.
    /// </summary>
    Task<ApiResponse<List<ArtikelDTO>>> SearchArtikliAsync(IskanjeArtiklovDto searchDto);

    // Blagajne
    Task<ApiResponse<List<BlagajnaDTO>>> GetBlagajneByPoslovalnicaAsync(int poslovalnicaId);
    Task<ApiResponse<BlagajnaDTO>> CreateBlagajnaAsync(CreateBlagajnaDto blagajna);
    /// <summary>
    /// Opening and closing (ZakljuciBlagajnoAsync) both take the register id and a decimal amount,
    /// and both return an untyped object payload.
    /// </summary>
    Task<ApiResponse<object>> OdpriBlagajnoAsync(int blagajnaId, decimal zacetnoStanje);
    Task<ApiResponse<object>> ZakljuciBlagajnoAsync(int blagajnaId, decimal koncnoStanje);

    // Računi
    Task<ApiResponse<PosRacunResponse>> CreateBlagajniskiRacunAsync(CreateBlagajniskiRacunDto racun);
    Task<ApiResponse<PosRacunResponse>> GetBlagajniskiRacunAsync(int id);
    Task<ApiResponse<List<PosRacunResponse>>> GetPosRacuniAsync(DateTime? od = null, DateTime? @do = null, string? status = null);
    Task<ApiResponse<PosRacunResponse>> CreatePosRacunAsync(CreatePosRacunDto racun);
    Task<ApiResponse<PosRacunResponse>> GetPosRacunAsync(int id);
    /// <summary>
    /// Returns PosRacunDetailResponse, a separate type from the PosRacunResponse that
    /// GetPosRacunAsync returns for the same id.
    /// </summary>
    Task<ApiResponse<PosRacunDetailResponse>> GetPosRacunDetailAsync(int id);
    /// <summary>
    /// The status is a free string, and the signature constrains it to no fixed set of values.
    /// </summary>
    Task<ApiResponse<object>> UpdatePosRacunStatusAsync(int id, string status);

    // Načini plačila
    Task<ApiResponse<List<NacinPlacilaDTO>>> GetNaciniPlacilAsync();
    Task<ApiResponse<NacinPlacilaDTO>> GetNacinPlacilaAsync(int id);
    /// <summary>
    /// Looks a payment method up by its string sifra instead of its integer id.
    /// </summary>
    Task<ApiResponse<NacinPlacilaDTO>> GetNacinPlacilaBySifraAsync(string sifra);
    Task<ApiResponse<List<NacinPlacilaDTO>>> GetAktivniNaciniPlacilAsync();
    Task<ApiResponse<List<NacinPlacilaDTO>>> GetGotovinaNaciniPlacilAsync();
    Task<ApiResponse<List<NacinPlacilaDTO>>> GetKarticaNaciniPlacilAsync();
    Task<ApiResponse<NacinPlacilaDTO>> CreateNacinPlacilaAsync(CreateNacinPlacilaDTO dto);
    Task<ApiResponse<NacinPlacilaDTO>> UpdateNacinPlacilaAsync(int id, UpdateNacinPlacilaDTO dto);
    Task DeleteNacinPlacilaAsync(int id);

    // Stranke
    Task<ApiResponse<List<StrankaDTO>>> GetStrankeAsync(string? iskanje = null);
    Task<ApiResponse<StrankaDTO>> GetStrankaAsync(int id);
    Task<ApiResponse<StrankaDTO>> CreateStrankaAsync(CreateStrankaDto dto);

    // Cenovne skupine
    Task<ApiResponse<List<CenovnaSkupinaDTO>>> GetCenovneSkupineAsync();
    Task<ApiResponse<CenovnaSkupinaDTO>> CreateCenovnaSkupinaAsync(CreateCenovnaSkupinaDto dto);

    // Cenik
    Task<ApiResponse<List<CenikDTO>>> GetCenikiAsync();
    Task<ApiResponse<CenikDTO>> CreateCenikAsync(CreateCenikDto dto);

    // Happy hour
    Task<ApiResponse<List<HappyHourDTO>>> GetHappyHoursAsync();
    Task<ApiResponse<HappyHourDTO>> CreateHappyHourAsync(CreateHappyHourDto dto);

    // Delavci
    Task<ApiResponse<List<DelavecDTO>>> GetDelavciAsync();
    Task<ApiResponse<DelavecDTO>> GetDelavecAsync(int id);
    Task<ApiResponse<DelavecDTO>> CreateDelavecAsync(CreateDelavecDto dto);
    /// <summary>
    /// The update reuses CreateDelavecDto, unlike articles and payment methods, which have
    /// dedicated Update DTOs.
    /// </summary>
    Task<ApiResponse<DelavecDTO>> UpdateDelavecAsync(int id, CreateDelavecDto dto);
    Task DeleteDelavecAsync(int id);
    /// <summary>
    /// Takes only a PIN string and returns the matching DelavecDTO inside the response.
    /// </summary>
    Task<ApiResponse<DelavecDTO>> PreveriPinAsync(string pin);

    // Inventura
    Task<ApiResponse<List<InventuraDTO>>> GetInventureAsync();
    Task<ApiResponse<InventuraDTO>> GetInventuraAsync(int id);
    Task<ApiResponse<InventuraDTO>> CreateInventuraAsync(CreateInventuraDto dto);
    /// <summary>
    /// Keyed by the inventory line's postavkaId, not by the inventura id that PotrdiInventuroAsync
    /// uses.
    /// </summary>
    Task<ApiResponse<object>> PopisArtiklaAsync(int postavkaId, PopisArtiklaDto dto);
    Task<ApiResponse<object>> PotrdiInventuroAsync(int id);

    // KDS
    Task<ApiResponse<List<KdsZaslonDTO>>> GetKdsZasloneAsync();
    Task<ApiResponse<KdsZaslonDTO>> GetKdsZaslonAsync(int id);
    Task<ApiResponse<List<KdsZaslonDTO>>> GetKdsZasloneByProizvodnoMestoAsync(int proizvodnoMestoId);

    // Proizvodna mesta
    Task<ApiResponse<List<ProizvodnoMestoDTO>>> GetProizvodnaMestaAsync();
    Task<ApiResponse<ProizvodnoMestoDTO>> CreateProizvodnoMestoAsync(CreateProizvodnoMestoDto dto);

    // Naročila
    Task<ApiResponse<List<NarociloDTO>>> GetAktivnaNarocilaAsync();
    Task<ApiResponse<NarociloDTO>> GetNarociloAsync(int id);
    /// <summary>
    /// poslovalnicaId is required, blagajnaId may be null, and the order number is a string, not an
    /// int.
    /// </summary>
    Task<ApiResponse<NarociloDTO>> GetNarociloByStevilkaAsync(int poslovalnicaId, int? blagajnaId, string stevilkaNarocila);
    Task<ApiResponse<NarociloDTO>> CreateNarociloAsync(CreateNarociloDto dto);
    Task<ApiResponse<object>> PostavkaPripravljenaAsync(int postavkaId);
    Task<ApiResponse<object>> PostreziNarociloAsync(int id);

    // Dodatnih servisov
    Task<ApiResponse<List<ProstorDTO>>> GetProstoreAsync();
    /// <summary>
    /// lastId defaults to 0, and both location ids default to null.
    /// </summary>
    Task<ApiResponse<List<KdsObvestiloDTO>>> GetKdsObvestilaAsync(int lastId = 0, int? poslovalnicaId = null, int? blagajnaId = null);

    // Normativi
    Task<ApiResponse<List<NormativDTO>>> GetNormativeByArtikelAsync(int artikelId);
    Task<ApiResponse<NormativDTO>> CreateNormativAsync(CreateNormativDto dto);
    Task<ApiResponse<NormativDTO>> UpdateNormativAsync(int id, UpdateNormativDto dto);
    Task DeleteNormativAsync(int id);
    Task DeleteNormativPostavkaAsync(int id);
    /// <summary>
    /// Returns ApiResponse&lt;decimal&gt;, so the payload is a value type rather than a DTO.
    /// </summary>
    Task<ApiResponse<decimal>> GetNormativCenaAsync(int id);

    // Statistika
    Task<ApiResponse<DashboardDTO>> GetDashboardAsync();
    Task<ApiResponse<DnevnoPorociloDTO>> GetDnevnoPorociloAsync(DateTime? datum = null);
    Task<ApiResponse<List<PrometDTO>>> GetPrometAsync(DateTime? od = null, DateTime? @do = null);
    /// <summary>
    /// top defaults to 20 when the caller omits it, and both dates default to null.
    /// </summary>
    Task<ApiResponse<List<ArtikelDTO>>> GetTopArtikliAsync(DateTime? od = null, DateTime? @do = null, int top = 20);
    Task<ApiResponse<List<StrankaStatistikaDTO>>> GetStatistikaStrankAsync(DateTime? od = null, DateTime? @do = null);

    // Poslovalnice
    Task<ApiResponse<List<PoslovalnicaDTO>>> GetPoslovalniceAsync();
    Task<ApiResponse<PoslovalnicaDTO>> GetPoslovalnicaAsync(int id);
    Task<ApiResponse<PoslovalnicaDTO>> CreatePoslovalnicaAsync(CreatePoslovalnicaDto dto);
    Task<ApiResponse<PoslovalnicaDTO>> UpdatePoslovalnicaAsync(int id, UpdatePoslovalnicaDto dto);
    Task DeletePoslovalnicaAsync(int id);

    // Predračuni
    Task<ApiResponse<List<PredracunDTO>>> GetPredracuniAsync();
    /// <summary>
    /// Takes the same CreateBlagajniskiRacunDto as CreateBlagajniskiRacunAsync but returns an
    /// untyped object payload.
    /// </summary>
    Task<ApiResponse<object>> CreatePredracunAsync(CreateBlagajniskiRacunDto dto);
    /// <summary>
    /// Takes both the existing predračun id and a full CreateBlagajniskiRacunDto.
    /// </summary>
    Task<ApiResponse<object>> ConvertPredracunAsync(int id, CreateBlagajniskiRacunDto dto);

    // Prevzemi
    Task<ApiResponse<List<PrevzemDTO>>> GetPrevzemiAsync(DateTime? od = null, DateTime? @do = null);
    Task<ApiResponse<PrevzemDTO>> GetPrevzemAsync(int id);
    Task<ApiResponse<PrevzemDTO>> CreatePrevzemAsync(CreatePrevzemDto dto);
    Task<ApiResponse<object>> StornirajPrevzemAsync(int id);

    // Tiskalniki
    Task<ApiResponse<List<ProizvodnoMestoTiskalnikDTO>>> GetProizvodnaMestaTiskalnikiAsync();
    Task<ApiResponse<List<ProizvodnoMestoTiskalnikDTO>>> GetTiskalnikiByProizvodnoMestoAsync(int proizvodnoMestoId);

    // Enote mere
    Task<ApiResponse<List<EnotaMereDTO>>> GetEnoteMereAsync();

    // Skupine
    Task<ApiResponse<List<SkupinaDTO>>> GetSkupineNabavneAsync();
    Task<ApiResponse<List<SkupinaDTO>>> GetSkupineProdajneAsync();
    Task<ApiResponse<List<SkupinaHierarhijaDTO>>> GetSkupineProdajneHierarhijaAsync();
    Task<ApiResponse<List<SkupinaDTO>>> GetSkupineProdajneGlavneAsync();
    /// <summary>
    /// parentId is required, while GetSkupineProdajneGlavneAsync takes no parent.
    /// </summary>
    Task<ApiResponse<List<SkupinaDTO>>> GetSkupineProdajnePodskupineAsync(int parentId);
    Task<ApiResponse<SkupinaDTO>> CreateSkupinoNabavnoAsync(CreateSkupinaDto dto);
    Task<ApiResponse<SkupinaDTO>> CreateSkupinoProdajnoAsync(CreateSkupinaDto dto);

    // Dobavitelji
    Task<ApiResponse<List<DobaviteljDTO>>> GetDobaviteljiAsync();
    Task<ApiResponse<DobaviteljDTO>> CreateDobaviteljAsync(CreateDobaviteljDto dto);

    // Skladišče
    Task<ApiResponse<List<SkladisceDTO>>> GetSkladiscaAsync();
    Task<ApiResponse<SkladisceDTO>> CreateSkladisceAsync(CreateSkladisceDto dto);

    // Zaloga
    Task<ApiResponse<List<ZalogaInfo>>> GetZalogaBySkladisceAsync(int skladisceId);
    /// <summary>
    /// skladisceId is optional here. Note the argument order: artikelId comes first.
    /// </summary>
    Task<ApiResponse<ZalogaInfo>> GetZalogaArtiklaAsync(int artikelId, int? skladisceId = null);
    /// <summary>
    /// Both ids are required, and skladisceId comes first, the reverse of GetZalogaArtiklaAsync.
    /// Swapping two ints compiles silently.
    /// </summary>
    Task<ApiResponse<ZalogaInfo>> GetZalogaSkladisceArtiklaAsync(int skladisceId, int artikelId);

    // FIFO Zaloga
    Task<ApiResponse<List<FifoZalogaDTO>>> GetFifoZalogaAsync(int? skladisceId = null, int? artikelId = null);

    // Gibanje zaloge
    Task<ApiResponse<List<GibanjeZalogeDTO>>> GetGibanjeZalogeAsync(int artikelId, int? skladisceId = null);
    
    // Tiskalniki
    Task<ApiResponse<List<TiskalnikDTO>>> GetTiskalnikiAsync();
    Task<ApiResponse<TiskalnikDTO>> GetTiskalnikAsync(int id);

    // Uporabniki (CRUD)
    Task<ApiResponse<List<UporabnikDTO>>> GetUporabnikiAsync();
    Task<ApiResponse<UporabnikDTO>> CreateUporabnikAsync(CreateUporabnikDto dto);
    /// <summary>
    /// The update reuses CreateUporabnikDto, just as the worker and order updates reuse their
    /// Create DTOs.
    /// </summary>
    Task<ApiResponse<UporabnikDTO>> UpdateUporabnikAsync(int id, CreateUporabnikDto dto);
    Task DeleteUporabnikAsync(int id);

    // Zaključek dneva
    Task<ApiResponse<object>> CreateZakljucekAsync(CreateZakljucekDto dto);

    // Številčenje nastavitev
    Task<ApiResponse<List<StevilcenjeNastavitevDTO>>> GetStevilcenjeNastavitveAsync(int? poslovalnicaId = null, int? blagajnaId = null, int? leto = null);

    // FURS
    Task<ApiResponse<FursSlovenijaSyncResponse>> SyncFiskalizacijaSlovenijaAsync(int? poslovalnicaId = null, int? blagajnaId = null);
    /// <summary>
    /// Takes a single request object, while the sync call above takes only two optional ids.
    /// </summary>
    Task<ApiResponse<FursPotrdiRacunResponse>> PotrdiRacunSlovenijaAsync(FursPotrdiRacunRequest request);

    // Update naročila
    Task<ApiResponse<NarociloDTO>> UpdateNarociloAsync(int id, CreateNarociloDto dto);
    /// <summary>
    /// The status is a plain string, just as in UpdatePosRacunStatusAsync.
    /// </summary>
    Task<ApiResponse<object>> UpdateNarociloStatusAsync(int id, string status);

    // Utility
    Task<bool> CheckConnectionAsync();
    /// <summary>
    /// Takes no arguments, so whatever it returns depends only on client state such as the base URL
    /// and the token.
    /// </summary>
    Task<ApiResponse<RacunInfo>> GetRacunInfoAsync();

    // Artikel proizvodna mesta (print route info)
    Task<ApiResponse<List<ArtikelProizvodnoMestoDTO>>> GetArtikelProizvodnaMestaAsync(int racunId);
}

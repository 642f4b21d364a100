/*
 * Code-behind for a XAML page that fills its pickers once in the constructor. Each time the page
 * appears it reapplies translated text and the layout, but it loads Bluetooth printers and runs
 * LoadNastavitveAsync only on the first appearance.
 */
using BrileNix;
using LorlaNex.Models.LocalCache;
using LorlaNex.Services;

namespace BrileNix.Pages;
[Microsoft.Maui.Controls.Xaml.XamlFilePath("Pages\\NastavitvePage.xaml")]
public partial class NastavitvePage : PosContentPage
{
	private readonly ILocalDbService _localDb;
	private readonly IApiService _apiService;
	private readonly ISyncService _syncService;
	/// <summary>
	/// Set only after both awaited loads in OnAppearing complete, so later appearances keep what is
	/// already shown.
	/// </summary>
	private bool _loaded;
	private bool _phoneLayout;
	private bool _polnimFiltre;
	private List<Prostor> _prostori = new();
	private List<Miza> _mize = new();
	private List<ProizvodnoMestoCache> _mesta = new();
	private List<ArtikelCache> _artikli = new();
	private List<TiskalnikCache> _tiskalniki = new();
	private List<RawPrintTransport.BluetoothPrinterInfo> _bluetoothPrinters = new();

	public NastavitvePage(ILocalDbService localDb, IApiService apiService, ISyncService syncService)
	{
		_localDb = localDb;
		_apiService = apiService;
		_syncService = syncService;
		InitializeComponent();
		TemaCombo.ItemsSource = ThemeService.AllThemes.Select(t => t.Name).ToList();
		RacunPrinterTip.ItemsSource = ReceiptPrinterTypes();
		PovezavaCombo.ItemsSource = PrinterConnectionTypes();
		// Preselects the first connection type so the picker starts with a choice.
		PovezavaCombo.SelectedIndex = 0;
		// Recomputes the layout on every size change, such as a rotation.
		SizeChanged += (_, _) => ApplyResponsiveLayout();
	}

	protected override async void OnAppearing()
	{
		base.OnAppearing();
		NaloziPrevedeneStringe();
		PrepareAndroidControls(Content);
		ApplyResponsiveLayout();
		// The steps above run on every appearance, and the loads below run once.
		if (_loaded) return;

		// Sparjeni tiskalniki pred nastavitvami, da se shranjeni Bluetooth tiskalnik izbere v seznamu.
		await NaloziBluetoothTiskalnikeAsync();
		await LoadNastavitveAsync();
		_loaded = true;
	}

}

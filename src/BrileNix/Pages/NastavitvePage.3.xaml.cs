using BrileNix;
using BrileNix.Data;
using BrileNix.ENUM;
using BrileNix.Model;
using BrileNix.Services;
using static BrileNix.Model.Invoice;

namespace BrileNix.Pages;
[Microsoft.Maui.Controls.Xaml.XamlFilePath("Pages\\NastavitvePage.xaml")]
public partial class NastavitvePage : PosContentPage
{
	public NastavitvePage()
	{
		InitializeComponent();
	}

}

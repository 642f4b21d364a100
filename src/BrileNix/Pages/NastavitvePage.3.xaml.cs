using BrileNix;

namespace BrileNix.Pages;
[Microsoft.Maui.Controls.Xaml.XamlFilePath("Pages\\NastavitvePage.xaml")]
public partial class NastavitvePage : PosContentPage
{
	public NastavitvePage()
	{
		InitializeComponent();
	}

}

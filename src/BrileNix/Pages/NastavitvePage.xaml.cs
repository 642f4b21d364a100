using ESCPOS_NET.Emitters;

namespace BrileNix.Pages
{
    public partial class NastavitvePage : PosContentPage
    {
    }
}

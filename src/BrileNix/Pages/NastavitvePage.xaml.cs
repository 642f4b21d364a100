using ESCPOS_NET.Emitters;
using LorlaNex.Pages.Helpers;
using LorlaNex.Resources.Texts;
using BrileNix.Services;
using BrileNix.Pages.Base;

namespace BrileNix.Pages
{
    public partial class NastavitvePage : PosContentPage
    {
    }
}

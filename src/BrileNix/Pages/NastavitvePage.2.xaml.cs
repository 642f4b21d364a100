using Microsoft.Maui.Controls;
using BrileNix.Classes;

namespace BrileNix.Pages;

public partial class NastavitvePage : PosContentPage {
    sealed partial class vm {
        public vm() {
        }
    }
}

using System.Net.Sockets;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using Newtonsoft.Json;

namespace BrileNix.Pages;

public partial class NastavitvePage : PosContentPage
{
    private sealed partial class vl
    {
    }
}

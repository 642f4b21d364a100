using System.Net.Sockets;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using Newtonsoft.Json;
using LorlaNex.DB;
using LorlaNex.DB.TableModels;
using LorlaNex.DB.TypeModels;
using LorlaNex.DB.TypePrinter;
using LorlaNex.Komponente;
using LorlaNex.Utils;
using BrileNix.Pages.SettingsPage;
using BrileNix.Service;

namespace BrileNix.Pages;

public partial class NastavitvePage : PosContentPage
{
    private sealed partial class vl
    {
    }
}

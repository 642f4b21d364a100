// Stand-in for the phone (the MAUI host): starts the app from MauiProgram.CreateMauiApp(), opens the
// App's window, runs the UI loop, prints the current screen as text and takes the user's taps and
// typing from standard input, one command a line (also piped from a file):
//   show | tap TEXT | tap ROW > TEXT | type FIELD TEXT | enter FIELD | pick FIELD ITEM | answer TEXT | back | wait MS | quit
// (tap ROW > TEXT: TEXT inside the list row whose text contains ROW; a # starts a comment)
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.StandIn;

Console.OutputEncoding = System.Text.Encoding.UTF8;
Dialog.Shown += d => Console.WriteLine(">> " + d);

var app = BrileNix.MauiProgram.CreateMauiApp();
var application = (Application)app.Services.GetRequiredService<IApplication>();
var screen = new Screen(application.OpenWindow());
screen.Idle();
Console.WriteLine(screen.Show());

var input = new BlockingCollection<string?>();
new Thread(() => { string? line; while ((line = Console.ReadLine()) != null) input.Add(line); input.Add(null); }) { IsBackground = true }.Start();

while (true)
{
    string? line;
    while (!input.TryTake(out line)) screen.Wait(50); // the app keeps running while the user thinks
    if (line == null || line.Trim() == "quit") break;
    line = System.Text.RegularExpressions.Regex.Replace(line, @"(^|\s+)#.*$", ""); // comments
    var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    if (parts.Length == 0) continue;
    var arg = parts.Length > 1 ? parts[1] : "";
    string Field() => arg.Split(' ', 2)[0];
    string Rest() => arg.Split(' ', 2).ElementAtOrDefault(1) ?? "";
    Console.WriteLine("> " + line.Trim());
    try
    {
        switch (parts[0])
        {
            case "show": Console.WriteLine(screen.Show()); break;
            case "tap": screen.Tap(arg); break;
            case "type": screen.Type(Field(), Rest()); break;
            case "enter": screen.Enter(arg); break;
            case "pick": screen.Pick(Field(), Rest()); break;
            case "answer": screen.Answer(arg); break;
            case "back": screen.Back(); break;
            case "wait": screen.Wait(int.Parse(arg)); break;
            default: Console.WriteLine("? show | tap TEXT | tap ROW > TEXT | type FIELD TEXT | enter FIELD | pick FIELD ITEM | answer TEXT | back | wait MS | quit"); break;
        }
    }
    catch (Exception ex)
    {
        Console.WriteLine("!! " + (ex.InnerException ?? ex).Message);
    }
}
app.Dispose();

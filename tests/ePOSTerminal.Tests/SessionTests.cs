using BrileNix.Pages;

namespace ePOSTerminal.Tests;

/// <summary>Session jobs from the start screen: J1 resume a saved login, J2 log in, J3 business unit and register, J4 log out.</summary>
public class SessionTests
{
    [Fact]
    public async Task J2_J3_LogIn_PickUnitAndRegister_OpensTheMenu()
    {
        await using var app = await TestApp.StartAsync(loggedIn: false);
        var s = app.Screen;

        s.Type("Email", "demo@eposterminal.si").Type("Geslo", "demo123").Tap("Prijava");
        Assert.IsType<PoslovalnicaBlagajnaPage>(s.Page);
        s.Pick("Poslovalnica", "Bar Obala").Pick("Blagajna", "šank").Tap("✓");

        Assert.IsType<MenuPage>(s.Page);
        Assert.Contains("Bar Obala | Blagajna šank", s.Show());
    }
}

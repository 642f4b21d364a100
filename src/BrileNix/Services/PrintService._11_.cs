using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using ESCPOS_NET.Emitters;
using LorlaNex.Models;

namespace LorlaNex.Services;

public class PrintResult
{
    public int Poslano { get; private set; }
    public List<string> Napake { get; } = new();

    public bool Success => Poslano > 0 && !Napake.Any();

    public string Message => Napake.Any()
        ? string.Join(Environment.NewLine, Napake.Distinct())
        : $"{LocalizationService.GetString("Print.Printed")}: {Poslano}";

    public void AddPrinted()
    {
        Poslano++;
    }

    public void AddError(string message)
    {
        if (!string.IsNullOrWhiteSpace(message))
        {
            Napake.Add(message.Trim());
        }
    }

    public void Merge(PrintResult other)
    {
        if (other == null)
        {
            return;
        }

        Poslano += other.Poslano;
        Napake.AddRange(other.Napake);
    }
}

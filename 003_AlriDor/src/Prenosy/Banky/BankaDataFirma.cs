/*
 * Holds the company-side header values for one bank payment file: today's date, the due date, the
 * company's account, bank, SWIFT, IBAN and addresses, the total amount, the item count and the
 * company id. BankaGenFile builds one instance from the deserialized transactions and renders it
 * into both the header and the footer templates. Each public property name is a placeholder name,
 * written as {{name}} in a template. BankaDataTransakce.SeznamPolozek lists the Description texts.
 */
using System;
using System.ComponentModel;
using AlriDor.Funkce;

namespace AlriDor.Prenosy.Banky;

public class BankaDataFirma : BankaDataBase
{
    /// <summary>
    /// Read from the local clock on every access, date part only, so rendering just after midnight
    /// can differ from an earlier read. The numbered copies return the same value under separate
    /// names, so each name can have its own template detail item and formatting.
    /// </summary>
    [Description("dnešní datum")] 
    public DateTime dnesni_datum { get { return DateTime.Now.Date; } }
    
    [Description("dnešní datum")] 
    public DateTime dnesni_datum1 => dnesni_datum;
    
    [Description("dnešní datum")] 
    public DateTime dnesni_datum2 => dnesni_datum;
    
    [Description("dnešní datum")] 
    public DateTime dnesni_datum3 => dnesni_datum;
    
    /// <summary>
    /// BankaGenFile sets this to the earliest splatnost among the transactions; the numbered copies
    /// mirror it under separate placeholder names.
    /// </summary>
    [Description("datum splatnosti platby")] 
    public DateTime splatnost { get; set; }
    
    [Description("datum splatnosti platby")] 
    public DateTime splatnost1 => splatnost;
    
    [Description("datum splatnosti platby")] 
    public DateTime splatnost2 => splatnost;
    
    [Description("datum splatnosti platby")] 
    public DateTime splatnost3 => splatnost;
    
    
    /// <summary>
    /// BankaGenFile fills each company field from the first transaction where that field is
    /// non-empty, and uses an empty string when none has it.
    /// </summary>
    [Description("Bankovní účet firmy")] 
    public string? firma_ucet { get; set; }
    
    [Description("Číslo banky  firemního účtu")] 
    public string? firma_banka { get; set; }
    
    [Description("SWIFT firemního účtu")] 
    public string? firma_swift { get; set; }
    
    [Description("IBAN firemního účtu")] 
    public string? firma_iban { get; set; }

    /// <summary>
    /// The Castka marker makes _nahrady format this through CastkaUpr, e.g. 300.75 becomes "300"
    /// unless the currency is EUR.
    /// </summary>
    [Description("Suma částek na hromadném příkaze")]
    [Castka]
    public decimal suma { get; set; }

    /// <summary>
    /// Set to the number of transactions in the file.
    /// </summary>
    [Description("Celkový počet položek na příkaze")]
    public int pocet_polozek { get; set; }

    /// <summary>
    /// Taken from the first transaction whose id_podniku is above zero, otherwise 0.
    /// </summary>
    [Description("ID podniku")]
    public int id_podniku { get; set; }
    
    
    [Description("adresa firma-ulice držitele cílového účtu")]
    public string? firma_adresa_ulice { get; set; }
    [Description("adresa firma-místo držitele cílového účtu")]
    public string? firma_adresa_misto { get; set; }
    [Description("adresa firma-číslo držitele cílového účtu")]
    public string? firma_adresa_cislo { get; set; }
    [Description("adresa firma -psč držitele cílového účtu")]
    public string? firma_adresa_psc { get; set; }
    [Description("adresa firma-stát držitele cílového účtu")]
    public string? firma_adresa_stat { get; set; }
    [Description("adresa firemní banky-ulice držitele cílového účtu")]
    public string? firma_banka_adresa_ulice { get; set; }
    [Description("adresa firemní banky-místo držitele cílového účtu")]
    public string? firma_banka_adresa_misto { get; set; }
    [Description("adresa firemní banky-číslo držitele cílového účtu")]
    public string? firma_banka_adresa_cislo { get; set; }
    [Description("adresa firemní banky-psč držitele cílového účtu")]
    public string? firma_banka_adresa_psc { get; set; }
    [Description("adresa firemní banky-stát držitele cílového účtu")]
    public string? firma_banka_adresa_stat { get; set; }

}

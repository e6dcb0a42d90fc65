/*
 * Carries an operation type, a Spz string that defaults to empty, and a Platnost date.
 */
namespace AlriDor.Pozadavky;
using System;
public class DlouhodobeZapujceniVozidla
{
    public DlouhodobeZapujceniVozidlaTypOperaceEnum TypOperace { get; set; }
    public string Spz { get; set; } = string.Empty;
    public DateTime Platnost { get; set; }
}

using System;
using System.Collections.Generic;
using AlriDor.Dochazka;
using Xunit;

namespace Backend.Tests.Dochazka
{
    /// <summary>AlriDor.Dochazka.VypocetPrestavek: afternoon and night minutes of the worked time inside a shift.</summary>
    public class VypocetPrestavekTests
    {
        [Fact]
        public void OdpracDobaPriplatky_SplitsWorkedTimeByTheModelsShiftBoundaries()
        {
            var den = new DateTime(2026, 3, 2);
            var zam = new StrZam { ParametryDochazky = new ParDoch { Ranni_od = 360, Odpol_od = 840, Nocni_od = 1320 } };
            var odprac = new List<StrSmena>
            {
                new StrSmena { CasOd = den.AddHours(12), CasDo = den.AddHours(23) },
                new StrSmena { CasOd = den.AddHours(23.5), CasDo = den.AddHours(30) },
            };
            var smena = new StrSmena { CasOd = den, CasDo = den.AddDays(1) };

            VypocetPrestavek.OdpracDobaPriplatky(ref zam, den, ref odprac, ref smena);

            // 12:00-23:00 and 23:30-24:00 (the part inside the shift): 2 h morning, 8 h afternoon, 1.5 h night.
            Assert.Equal(690, smena.Delka);
            Assert.Equal(480, smena.Odpoledni);
            Assert.Equal(90, smena.Nocni);
        }
    }
}

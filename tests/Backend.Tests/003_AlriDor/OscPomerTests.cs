using System.Collections.Generic;
using AlriDor.Funkce;
using Xunit;

namespace Backend.Tests.AlriDorCore
{
    /// <summary>
    /// Row permissions (DataTableExtensions) look pairs up with List.Contains, and the bonus report
    /// sorts superiors with List.Sort: both rest on OSC_POMER's equality and order.
    /// </summary>
    public class OscPomerTests
    {
        [Fact]
        public void EqualByNumberAndEmployment()
        {
            var pristupne = new List<OSC_POMER> { new OSC_POMER { Os_cislo = 12, Cislo_pom = 1 } };

            Assert.Contains(new OSC_POMER { Os_cislo = 12, Cislo_pom = 1 }, pristupne);
            Assert.DoesNotContain(new OSC_POMER { Os_cislo = 12, Cislo_pom = 2 }, pristupne);
            Assert.DoesNotContain(new OSC_POMER { Os_cislo = 12 }, pristupne);
        }

        [Fact]
        public void SortsByNumberThenEmployment()
        {
            var list = new List<OSC_POMER>
            {
                new OSC_POMER { Os_cislo = 30, Cislo_pom = 1 },
                new OSC_POMER { Os_cislo = 7, Cislo_pom = 2 },
                new OSC_POMER { Os_cislo = 7, Cislo_pom = 1 },
            };

            list.Sort();

            Assert.Equal(new[] { "7_1", "7_2", "30_1" }, list.ConvertAll(o => o.ToString()));
        }
    }
}

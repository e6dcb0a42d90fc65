/*
 * Picks one main record from a group by reading named members through compiled getters.
 * GetHlavniPomer builds a getter for each member with CreateGetter and turns each record into a
 * tuple of those values plus the record. It then tries a chain of fallback rules, each used only
 * when the rule before it found nothing.
 */
namespace AlriDor
{
    using System.Linq;
    using System.Data.Common;
    using System.Data.SqlClient;
    using System;
    using System.Data;
    using System.Linq.Expressions;

    public static class JubileaExtensions
    {
        internal static T GetHlavniPomer<T>(this IGrouping<decimal, T> list, DateTime p_od, DateTime p_do) where T : class
        {
            // Each getter is compiled once and reused for every element. T must have these five
            // members, or PropertyOrField throws. Their types must match the casts below, because
            // unboxing to a different type fails.
            var gtr_cislo_pom = CreateGetter<T>("cislo_pom");
            var gtr_datum_nastupu = CreateGetter<T>("p_datum_nastupu");
            var gtr_datum_ukonc = CreateGetter<T>("p_datum_ukonc");
            var gtr_druh_pom = CreateGetter<T>("druh_pom");
            var gtr_vychozi_pomer = CreateGetter<T>("vychozi_pomer");


            var pomery = list
                .Select(x => new ip<short?, DateTime?, DateTime?, string, short?, T>(
                    (short?)gtr_cislo_pom(x),
                    (DateTime?)gtr_datum_nastupu(x),
                    (DateTime?)gtr_datum_ukonc(x),
                    (string)gtr_druh_pom(x),
                    (short?)gtr_vychozi_pomer(x),
                    x
                ))
                .ToList();

            T mainPomer = null;

            // If no record has a number, there is nothing to order by, so the group's first
            // element is returned.
            if (!pomery.Any(x => x.cislo_pom.HasValue))
                return list.FirstOrDefault();

            // A record marked as default wins outright unless its kind is "8", even when it lies
            // outside the period.
            mainPomer = pomery.FirstOrDefault(x => x.vychozi_pomer.HasValue && x.druh_pom != "8")?.item;
            // Null dates count as open-ended, so a record is excluded only if it starts after p_do
            // or ends before p_od. This deferred query is reused by both steps below.
            var potencialnePomery = pomery
                .Where(x => (x.datum_nastupu == null || x.datum_nastupu <= p_do) && (x.datum_ukonc == null || x.datum_ukonc >= p_od));

            if (mainPomer == null)
            {
                var minD = potencialnePomery.Where(x => x.druh_pom == "1" && x.cislo_pom.HasValue).Min(x => x.cislo_pom);
                mainPomer = potencialnePomery.FirstOrDefault(x => x.cislo_pom == minD)?.item;
            }

            if (mainPomer == null)
            {
                var minD = potencialnePomery.Where(x => x.cislo_pom.HasValue).Min(x => x.cislo_pom);
                mainPomer = potencialnePomery.FirstOrDefault(x => x.cislo_pom == minD)?.item;
            }

            if (mainPomer == null)
            {
                // If nothing overlaps the period, keep the records that ended by p_do with the
                // latest end date. Among those, prefer kind "1" with the lowest number, else take
                // the lowest number.
                var pozPomEnd = pomery.Where(x => x.datum_ukonc <= p_do).ToList();
                var maxDatumUkondc = pozPomEnd.Max(u => u.datum_ukonc);
                var potencApomery = pozPomEnd.Where(x => x.datum_ukonc == maxDatumUkondc);
                var minD = potencApomery.Where(x => x.druh_pom == "1" && x.cislo_pom.HasValue).Min(x => x.cislo_pom);
                mainPomer = potencApomery.FirstOrDefault(x => x.cislo_pom == minD)?.item;

                if (mainPomer == null)
                {
                    minD = potencApomery.Where(x => x.cislo_pom.HasValue).Min(x => x.cislo_pom);
                    mainPomer = potencApomery.FirstOrDefault(x => x.cislo_pom == minD)?.item;
                }
            }

            if (mainPomer == null)
            {
                // This last step keeps the result non-null for any non-empty group.
                mainPomer = pomery.FirstOrDefault()?.item;
            }

            return mainPomer;

        }


        /// <summary>
        /// Builds and compiles x =&gt; (object)x.member, which boxes value-type members.
        /// </summary>
        public static Func<T, object> CreateGetter<T>(string propertyName)
        {

            ParameterExpression param = Expression.Parameter(typeof(T), "x");
            return Expression.Lambda<Func<T, object>>(Expression.Convert(Expression.PropertyOrField(param, propertyName), typeof(object)), param).Compile();
        }
    }
}

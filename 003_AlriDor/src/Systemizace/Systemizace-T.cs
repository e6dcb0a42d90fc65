/*
 * Answers reporting-line questions over an organisational tree whose nodes carry a Data map, where
 * typ_polozky 1 marks a position keyed by id_pracmist and -1 marks a person under it keyed by
 * os_cislo and cislo_pom. SystemizacniStrom finds a starting position by position id, by person
 * number, or by person plus relation number. It then hands the superior and subordinate walks to
 * MistoVSystemizaci. MistaVSystemizaci holds the resulting positions and turns them into id lists,
 * person numbers, (person, relation) pairs or flat radek_stromu rows. A person number alone can
 * match several positions, so those overloads merge the results from each one, while callers of
 * the other two lookups treat null as not found.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Runtime.Serialization;
using System.Web.Compilation;
using System.Web.UI;
using Telerik.Windows.Documents.Flow.Model;
using Telerik.Windows.Documents.Flow.Model.Editing;

namespace AlriDor.Systemizace
{
    /// <summary>
    /// Set of positions produced by the tree walks; its walk methods union results over all
    /// members, and its Get methods flatten members to ids, people or rows.
    /// </summary>
    public class MistaVSystemizaci: List<MistoVSystemizaci>
    {
        public MistaVSystemizaci() : base() { }
        /// <summary>
        /// Wraps each raw node as a position via ToMisto in input order; nothing is filtered by
        /// typ_polozky here, so the Get methods do that filtering themselves.
        /// </summary>
        public MistaVSystemizaci(IEnumerable<Data.NVNode> list): base()
        {
            foreach (var item in list)
            {
                this.Add(item.ToMisto());
            }
        }
        /// <summary>
        /// Unions the superiors of every member; Distinct, using the element type's equality, drops
        /// a position reached from two members.
        /// </summary>
        public MistaVSystemizaci Nadrizena()
        {
            return this.SelectMany(x => x.Nadrizena()).Distinct().ToMista();
        }
        public MistaVSystemizaci PrimoNadrizena()
        {
            // Each member contributes only its one direct superior, wrapped in a one-element list
            // so SelectMany can flatten them.
            return this.SelectMany(x => new MistaVSystemizaci { x.PrimoNadrizene() }).Distinct().ToMista();
        }
        public MistaVSystemizaci Podrizena()
        {
            return this.SelectMany(x => x.Podrizena()).Distinct().ToMista();
        }
        /// <summary>
        /// No Distinct is applied here, so the result keeps whatever duplicates the members' own
        /// subordinate lists contain.
        /// </summary>
        public MistaVSystemizaci PrimoPodrizena()
        {
            return this.SelectMany(x => x.PrimoPodrizena()).ToMista();
        }
        /// <summary>
        /// Returns the distinct id_pracmist of members that are positions (typ_polozky 1). The
        /// casts are unboxing conversions, so typ_polozky must be stored as a boxed short and
        /// id_pracmist as a boxed int, or InvalidCastException is thrown. Example: members with ids
        /// 4, 4 and 9 give [4, 9].
        /// </summary>
        public List<int> GetMista()
        {
            return new List<int>().Concat(this.FindAll(x => (short)x.Data["typ_polozky"] == 1)
                .Select(x => (int)x.Data["id_pracmist"]))
                .Distinct().ToList();
        }
        /// <summary>
        /// Collects person numbers from the direct children of position members. A child counts
        /// when it has os_cislo and typ_polozky -1, and the ContainsKey test runs first, so
        /// children without a number are skipped before any cast. A person with two relations under
        /// one position yields one number after Distinct.
        /// </summary>
        public List<decimal> GetLide()
        {
            return new List<decimal>().Concat(this.FindAll(x => (short)x.Data["typ_polozky"] == 1)
                .SelectMany(x => x.Children.FindAll(y => y.Data.ContainsKey("os_cislo") && (short)y.Data["typ_polozky"] == -1))
                .Select(z => (decimal)z.Data["os_cislo"])).Distinct().ToList();
        }
        /// <summary>
        /// Like GetLide, but keeps the relation number and requires both keys. Tuple compares by
        /// value, so Distinct merges equal pairs: (1001, 1) listed twice collapses to one entry,
        /// while (1001, 1) and (1001, 2) both stay.
        /// </summary>
        public List<Tuple<decimal, short>> GetPomery()
        {
            return new List<Tuple<decimal, short>>().Concat(this.FindAll(x => (short)x.Data["typ_polozky"] == 1)
                            .SelectMany(x => x.Children.FindAll(y => y.Data.ContainsKey("os_cislo") && y.Data.ContainsKey("cislo_pom") && (short)y.Data["typ_polozky"] == -1))
                            .Select(z => new Tuple<decimal, short>((decimal)z.Data["os_cislo"], (short)z.Data["cislo_pom"]))).Distinct().ToList();
        }
        /// <summary>
        /// Flattens the position members into grid rows, one row per person in each position.
        /// </summary>
        public List<radek_stromu> GetData()
        {
            // One row per position member; the GetNullOrData helpers convert each stored value
            // into the nullable row fields.
            var r = this.AsEnumerable().Where(m => (short)m.Data["typ_polozky"] == 1).Select(m => new radek_stromu
            {
                id_stromu = Data.GetNullOrData.GetInt32(m.Data["id_stromu"]),
                id_pracmist = Data.GetNullOrData.GetInt32(m.Data["id_pracmist"]),
                id_nadrizeny = Data.GetNullOrData.GetInt32(m.Data["id_pracmist"]),
                poradi = Data.GetNullOrData.GetInt16(m.Data["poradi"]),
                cis_pracmist = Data.GetNullOrData.GetString(m.Data["cis_pracmist"], true),
                naz_pracmist = Data.GetNullOrData.GetString(m.Data["nazev"], true)
            });
            // Person rows come from the children of every member, not only positions, and carry
            // their parent's id_pracmist so they can be matched back to a position row.
            var lide = this.SelectMany(x => x.Children.FindAll(y => (short)y.Data["typ_polozky"] == -1)).Select(z => new radek_stromu
            {
                id_pracmist = Data.GetNullOrData.GetInt32(z.Parent.Data["id_pracmist"]),
                os_cislo = Data.GetNullOrData.GetDecimal(z.Data["os_cislo"]),
                cislo_pom = Data.GetNullOrData.GetInt16(z.Data["cislo_pom"]),
                zamestnanec = Data.GetNullOrData.GetString(z.Data["nazev"], true)
            });
            // GroupJoin plus DefaultIfEmpty forms a left outer join. A position with two people
            // yields two rows, and a position with none yields one row whose os_cislo, cislo_pom
            // and zamestnanec are null. Person rows whose parent id matches no position row are
            // dropped. Both deferred queries run only here, at ToList.
            return r.GroupJoin(lide, m => m.id_pracmist, os => os.id_pracmist, (m, os) => new { m, os })
                .SelectMany(a => a.os.DefaultIfEmpty(), (a, o) => new radek_stromu { id_stromu = a.m.id_stromu, id_pracmist = a.m.id_pracmist, id_nadrizeny = a.m.id_nadrizeny, poradi = a.m.poradi, cis_pracmist = a.m.cis_pracmist, naz_pracmist = a.m.naz_pracmist, os_cislo = o == null ? (decimal?)null : o.os_cislo, cislo_pom = o == null ? (short?)null : o.cislo_pom, zamestnanec = o == null ? null : o.zamestnanec }).ToList();
        }
    }
    /// <summary>
    /// Tree of positions and people; every lookup searches the nodes of the tree's first element,
    /// so LINQ First throws InvalidOperationException on an empty tree.
    /// </summary>
    [Serializable]
    public class SystemizacniStrom : Data.NVTree, ISerializable
    {
        public SystemizacniStrom() : base() { }
        /// <summary>
        /// Serialization constructor; the base tree restores all state.
        /// </summary>
        protected SystemizacniStrom(SerializationInfo serInfo, StreamingContext context) : base(serInfo, context) { }
        /// <summary>
        /// Finds the position node with this id_pracmist and typ_polozky 1; the ContainsKey check
        /// keeps nodes without an id away from the cast.
        /// </summary>
        public MistoVSystemizaci GetMistoVSystemizaci(int id_pracmist)
        {
            return this.First().FirstOrDefault(x => x.Data.ContainsKey("id_pracmist") && (int)x.Data["id_pracmist"]== id_pracmist && (short)x.Data["typ_polozky"] == 1).ToMisto();
        }
        /// <summary>
        /// A person can sit under several positions, one per relation, so this returns the distinct
        /// parents of every matching person node. The list is empty when nothing matches.
        /// </summary>
        public MistaVSystemizaci GetMistoVSystemizaci(decimal os_cislo)
        {
            return this.First().FindAll(x => x.Data.ContainsKey("os_cislo") && (decimal)x.Data["os_cislo"] == os_cislo && (short)x.Data["typ_polozky"] == -1).Select(x => x.Parent).Distinct().ToList().ToMista();
        }
        /// <summary>
        /// Person plus relation number picks one person node, and its parent is the position. The
        /// null-conditional makes the whole result null when no node matches; if several match, the
        /// first wins.
        /// </summary>
        public MistoVSystemizaci GetMistoVSystemizaci(decimal os_cislo, short cislo_pom)
        {
            return this.First().FirstOrDefault(x => x.Data.ContainsKey("os_cislo") && x.Data.ContainsKey("cislo_pom") && (decimal)x.Data["os_cislo"] == os_cislo && (short)x.Data["cislo_pom"] == cislo_pom && (short)x.Data["typ_polozky"] == -1)?.Parent.ToMisto();
        }
        /// <summary>
        /// Returns null, not an empty list, when the position is not in the tree; the pair overload
        /// below does the same.
        /// </summary>
        public MistaVSystemizaci Nadrizena(int id_pracmist)
        {
            var misto = this.GetMistoVSystemizaci(id_pracmist);
            if (misto == null) return null;
            else return misto.Nadrizena();
        }
        public MistaVSystemizaci Nadrizena(decimal os_cislo, short cislo_pom)
        {
            var misto = this.GetMistoVSystemizaci(os_cislo, cislo_pom);
            if (misto == null) return null;
            else return misto.Nadrizena();
        }
        /// <summary>
        /// Merges the superiors of each position the person holds. AddRange does not deduplicate,
        /// so a superior shared by two of the person's positions appears twice.
        /// </summary>
        public MistaVSystemizaci Nadrizena(decimal os_cislo)
        {
            MistaVSystemizaci seznam = new MistaVSystemizaci();
            foreach (var misto in this.GetMistoVSystemizaci(os_cislo))
            {
                MistaVSystemizaci nadrizeny = misto.Nadrizena();
                if (nadrizeny != null) seznam.AddRange(nadrizeny);
            }
            return seznam;
        }
        public MistoVSystemizaci PrimoNadrizene(int id_pracmist)
        {
            var misto = this.GetMistoVSystemizaci(id_pracmist);
            if (misto == null) return null;
            else return misto.PrimoNadrizene();
        }
        /// <summary>
        /// Collects one direct superior per position the person holds and skips nulls, so the list
        /// can be shorter than the number of positions.
        /// </summary>
        public MistaVSystemizaci PrimoNadrizene(decimal os_cislo)
        {
            MistaVSystemizaci seznam = new MistaVSystemizaci();
            foreach (var misto in this.GetMistoVSystemizaci(os_cislo))
            {
                MistoVSystemizaci nadrizeny = misto.PrimoNadrizene();
                if (nadrizeny != null) seznam.Add(nadrizeny);
            }
            return seznam;
        }
        public MistoVSystemizaci PrimoNadrizene(decimal os_cislo, short cislo_pom)
        {
            var misto = this.GetMistoVSystemizaci(os_cislo, cislo_pom);
            if (misto == null) return null;
            else return misto.PrimoNadrizene();
        }
        public MistaVSystemizaci Podrizena(int id_pracmist)
        {
            var misto = this.GetMistoVSystemizaci(id_pracmist);
            if (misto == null) return null;
            else return misto.Podrizena();
        }
        /// <summary>
        /// Same per-position merge as Nadrizena(decimal), again without deduplication.
        /// </summary>
        public MistaVSystemizaci Podrizena(decimal os_cislo)
        {
            MistaVSystemizaci seznam = new MistaVSystemizaci();
            foreach (var misto in this.GetMistoVSystemizaci(os_cislo))
            {
                MistaVSystemizaci podrizeny = misto.Podrizena();
                if (podrizeny != null) seznam.AddRange(podrizeny);
            }
            return seznam;
        }
        public MistaVSystemizaci Podrizena(decimal os_cislo, short cislo_pom)
        {
            var misto = this.GetMistoVSystemizaci(os_cislo, cislo_pom);
            if (misto == null) return null;
            else return misto.Podrizena();
        }
        /// <summary>
        /// A missing position gives an empty list here, unlike Podrizena, so the PrimoPodrizena
        /// projections below always receive a list.
        /// </summary>
        public MistaVSystemizaci PrimoPodrizena(int id_pracmist)
        {
            var misto = this.GetMistoVSystemizaci(id_pracmist);
            return misto?.PrimoPodrizena() ?? new MistaVSystemizaci();
        }
        public MistaVSystemizaci PrimoPodrizena(decimal os_cislo)
        {
            MistaVSystemizaci seznam = new MistaVSystemizaci();
            foreach (var misto in this.GetMistoVSystemizaci(os_cislo))
            {
                MistaVSystemizaci podrizeny = misto.PrimoPodrizena();
                if (podrizeny != null) seznam.AddRange(podrizeny);
            }
            return seznam;
        }
        public MistaVSystemizaci PrimoPodrizena(decimal os_cislo, short cislo_pom)
        {
            return this.GetMistoVSystemizaci(os_cislo, cislo_pom)?.PrimoPodrizena() ?? new MistaVSystemizaci();
        }
        /// <summary>
        /// These projections call straight through, so the int and pair overloads need a starting
        /// point that exists in the tree, because Podrizena returns null otherwise.
        /// </summary>
        public List<int> PodrizenaMista(int id_pracmist)
        {
            return this.Podrizena(id_pracmist).GetMista();
        }
        public List<int> PodrizenaMista(decimal os_cislo)
        {
            return this.Podrizena(os_cislo).GetMista();
        }
        public List<int> PodrizenaMista(decimal os_cislo, short cislo_pom)
        {
            return this.Podrizena(os_cislo, cislo_pom).GetMista();
        }
        public List<int> PrimoPodrizenaMista(int id_pracmist)
        {
            return this.PrimoPodrizena(id_pracmist).GetMista();
        }
        public List<int> PrimoPodrizenaMista(decimal os_cislo)
        {
            return this.PrimoPodrizena(os_cislo).GetMista();
        }
        public List<int> PrimoPodrizenaMista(decimal os_cislo, short cislo_pom)
        {
            return this.PrimoPodrizena(os_cislo, cislo_pom).GetMista();
        }
        public List<decimal> PodrizeniLide(int id_pracmist)
        {
            return this.Podrizena(id_pracmist).GetLide();
        }
        public List<decimal> PodrizeniLide(decimal os_cislo)
        {
            return this.Podrizena(os_cislo).GetLide();
        }
        public List<decimal> PodrizeniLide(decimal os_cislo, short cislo_pom)
        {
            return this.Podrizena(os_cislo, cislo_pom).GetLide();
        }
        public List<decimal> PrimoPodrizeniLide(int id_pracmist)
        {
            return this.PrimoPodrizena(id_pracmist).GetLide();
        }
        public List<decimal> PrimoPodrizeniLide(decimal os_cislo)
        {
            return this.PrimoPodrizena(os_cislo).GetLide();
        }
        public List<decimal> PrimoPodrizeniLide(decimal os_cislo, short cislo_pom)
        {
            return this.PrimoPodrizena(os_cislo, cislo_pom).GetLide();
        }
        public List<Tuple<decimal, short>> PodrizenePomery(int id_pracmist)
        {
            return this.Podrizena(id_pracmist).GetPomery();
        }
        public List<Tuple<decimal, short>> PodrizenePomery(decimal os_cislo)
        {
            return this.Podrizena(os_cislo).GetPomery();
        }
        public List<Tuple<decimal, short>> PodrizenePomery(decimal os_cislo, short cislo_pom)
        {
            return this.Podrizena(os_cislo, cislo_pom).GetPomery();
        }
        public List<Tuple<decimal, short>> PrimoPodrizenePomery(int id_pracmist)
        {
            return this.PrimoPodrizena(id_pracmist).GetPomery();
        }
        public List<Tuple<decimal, short>> PrimoPodrizenePomery(decimal os_cislo)
        {
            return this.PrimoPodrizena(os_cislo).GetPomery();
        }
        public List<Tuple<decimal, short>> PrimoPodrizenePomery(decimal os_cislo, short cislo_pom)
        {
            return this.PrimoPodrizena(os_cislo, cislo_pom).GetPomery();
        }

        /// <summary>
        /// Returns the single superior's id, or null when the starting position is unknown. First
        /// relies on that superior being a position node (typ_polozky 1), since GetMista filters
        /// out everything else.
        /// </summary>
        public int? PrimoNadrizeneMisto(int id_pracmist)
        {
            var misto = this.PrimoNadrizene(id_pracmist);
            if (misto != null) return new MistaVSystemizaci { misto }.GetMista().First();
            else return null;
        }
        /// <summary>
        /// The person-number overloads of the direct-superior projections always return a list,
        /// possibly with several ids, because PrimoNadrizene(decimal) never returns null.
        /// </summary>
        public List<int> PrimoNadrizeneMisto(decimal os_cislo)
        {
            return this.PrimoNadrizene(os_cislo).GetMista();
        }
        public int? PrimoNadrizeneMisto(decimal os_cislo, short cislo_pom)
        {
            var misto = this.PrimoNadrizene(os_cislo, cislo_pom);
            if (misto != null) return new MistaVSystemizaci { misto }.GetMista().First();
            else return null;
        }
        /// <summary>
        /// Wrapping the single superior in a new list reuses the list projections; null signals an
        /// unknown starting point.
        /// </summary>
        public List<decimal> PrimoNadrizeniLide(int id_pracmist)
        {
            var misto = this.PrimoNadrizene(id_pracmist);
            if (misto != null) return new MistaVSystemizaci { misto }.GetLide();
            else return null;
        }
        public List<decimal> PrimoNadrizeniLide(decimal os_cislo)
        {
            return this.PrimoNadrizene(os_cislo).GetLide();
        }
        public List<decimal> PrimoNadrizeniLide(decimal os_cislo, short cislo_pom)
        {
            var misto = this.PrimoNadrizene(os_cislo, cislo_pom);
            if (misto != null) return new MistaVSystemizaci { misto }.GetLide();
            else return null;
        }
        public List<Tuple<decimal, short>> PrimoNadrizenePomery(int id_pracmist)
        {
            var misto = this.PrimoNadrizene(id_pracmist);
            if (misto != null) return new MistaVSystemizaci { misto }.GetPomery();
            else return null;
        }
        public List<Tuple<decimal, short>> PrimoNadrizenePomery(decimal os_cislo)
        {
            return this.PrimoNadrizene(os_cislo).GetPomery();
        }
        public List<Tuple<decimal, short>> PrimoNadrizenePomery(decimal os_cislo, short cislo_pom)
        {
            var misto = this.PrimoNadrizene(os_cislo, cislo_pom);
            if (misto != null) return new MistaVSystemizaci { misto }.GetPomery();
            else return null;
        }


        /// <summary>
        /// As with the Podrizena projections, the int and pair overloads rely on Nadrizena finding
        /// the starting point.
        /// </summary>
        public List<int> NadrizenaMista(int id_pracmist)
        {
            return this.Nadrizena(id_pracmist).GetMista();
        }
        public List<int> NadrizenaMista(decimal os_cislo)
        {
            return this.Nadrizena(os_cislo).GetMista();
        }
        public List<int> NadrizenaMista(decimal os_cislo, short cislo_pom)
        {
            return this.Nadrizena(os_cislo, cislo_pom).GetMista();
        }
        public List<decimal> NadrizeniLide(int id_pracmist)
        {
            return this.Nadrizena(id_pracmist).GetLide();
        }
        public List<decimal> NadrizeniLide(decimal os_cislo)
        {
            return this.Nadrizena(os_cislo).GetLide();
        }
        public List<decimal> NadrizeniLide(decimal os_cislo, short cislo_pom)
        {
            return this.Nadrizena(os_cislo, cislo_pom).GetLide();
        }
        public List<Tuple<decimal, short>> NadrizenePomery(int id_pracmist)
        {
            return this.Nadrizena(id_pracmist).GetPomery();
        }
        public List<Tuple<decimal, short>> NadrizenePomery(decimal os_cislo)
        {
            return this.Nadrizena(os_cislo).GetPomery();
        }
        public List<Tuple<decimal, short>> NadrizenePomery(decimal os_cislo, short cislo_pom)
        {
            return this.Nadrizena(os_cislo, cislo_pom).GetPomery();
        }
    }
    /// <summary>
    /// Flat grid row built by GetData; every field is nullable, so a position with no people can
    /// leave the person fields empty.
    /// </summary>
    public class radek_stromu
    {
        public int? id_stromu;
        public int? id_pracmist;
        public int? id_nadrizeny;
        public short? poradi;
        public string cis_pracmist;
        public string naz_pracmist;
        public string zamestnanec;
        public decimal? os_cislo;
        public short? cislo_pom;
    }
}

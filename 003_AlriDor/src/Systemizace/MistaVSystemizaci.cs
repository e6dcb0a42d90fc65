using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using AlriDor.Data;
using AlriDor.PracovniMista;

namespace AlriDor.Systemizace
{
    ///<summary>
    /// Rekurzivní strom míst v systemizaci a zaměstnanců.
    /// </summary>
    [Serializable]
    public class MistoVSystemizaci : NVNode, ISerializable
    {
        public MistoVSystemizaci()
        {
        }

        public MistoVSystemizaci(NVNodeData data) : base(data)
        {
        }

        public MistoVSystemizaci(SerializationInfo serInfo, StreamingContext context) : base(serInfo, context)
        {
        }

        public MistoVSystemizaci(DataRow row) : base(row)
        {
        }

        /// <summary>
        /// Takes over data and children of a generic node and replaces it in the parent's list; the
        /// match is by the same Data reference. Nodes without typ_polozky are rejected.
        /// </summary>
        public MistoVSystemizaci(NVNode node) : this()
        {
            if (node.Data.ContainsKey("typ_polozky"))
            {
                Data = node.Data;
                Children = node.Children;
                // The parent must be non-null here; a root node passed in would fail on Parent.
                node.Parent.Children.RemoveAll(x => (object)x.Data == Data);
                Parent = node.Parent;
            }
            else
                throw new Exception("Uzel stromu není místo v systemizaci. Nelze přetypovat.");
        }

        ///<summary>
        /// Naplní a vrátí kolekci všech nadřízených pracovních míst v rámci systemizace. 
        /// Předka pokud sebou nese je uzel typu stromu. Metoda vrátí pouze uzly typu místa. 
        /// </summary>
        ///<returns>Vrací kolekci míst nadřízeností</returns>
        public MistaVSystemizaci Nadrizena()
        {
            var nadrizenost = new MistaVSystemizaci();
            for (var nadrizenoPoz = PrimoNadrizene(); nadrizenoPoz != null; nadrizenoPoz = nadrizenoPoz.PrimoNadrizene()
            )
                nadrizenost.Add(nadrizenoPoz);
            return nadrizenost;
        }

        ///<summary>
        /// Vrací primo nadřízené pracovní místo pro aktuální místo.  
        /// </summary>
        ///<returns>Pokud je místo prvotní vrací null</returns>
        public MistoVSystemizaci PrimoNadrizene()
        {
            // The superior position skips one tree level: if the parent is a tree node, its parent
            // is returned instead, which can itself be a tree node or null.
            return Parent != null
                ? (Int16) Parent.Data["typ_polozky"] == (int)enTypPolozkyPS.PracPoz ? Parent.ToMisto() : Parent.Parent?.ToMisto()
                : null;
        }

        ///<summary>
        /// Naplní a vrátí kolekci všech podřízených pracovních míst v rámci systemizace. 
        /// Metoda vrátí pouze uzly typu místa. 
        /// </summary>
        ///<returns>Vrací kolekci všech podřízených míst</returns>
        public MistaVSystemizaci Podrizena()
        {
            // Includes positions at any depth, including those inside nested trees; employee nodes
            // are filtered out by type.
            return this?.AllChildren
                .FindAll(x => (Int16) x.Data["typ_polozky"] == (int)enTypPolozkyPS.PracPoz)
                .ToMista() ?? new MistaVSystemizaci();
        }

        ///<summary>
        /// Naplní a vrátí kolekci přímo podřízených pracovních míst v rámci systemizace. 
        /// Obsahuje přímé potomky typu místa a položky přímo podřízených stromů.
        /// </summary>
        ///<returns>Vrací kolekci míst primo podřízených</returns>
        public MistaVSystemizaci PrimoPodrizena()
        {
            // Direct positions plus all children of directly nested trees; those tree children are
            // not filtered by type, unlike the first part.
            return (this?.Children.FindAll(x => (Int16) x.Data["typ_polozky"] == (int)enTypPolozkyPS.PracPoz)
                .Concat(
                    this.Children.FindAll(
                        x => (Int16) x.Data["typ_polozky"] == (int)enTypPolozkyPS.PracStrom)
                        .SelectMany(x => x.Children)))
                .ToList().ToMista() ?? new MistaVSystemizaci();
        }

        ///<summary>
        /// Vrací ID pracovního místa.
        /// </summary>
        ///<returns>Vrací ID pracovního místa.</returns>
        public int GetMisto()
        {
            // First throws when GetMista returns no id.
            return new MistaVSystemizaci {this}.GetMista().First();
        }

        ///<summary>
        /// Vrátí seznam čísel zaměstnanců, kteří zastávají tuto pracovní pozici
        /// </summary>
        /// <returns>Seznam os. čísel</returns>
        public List<decimal> GetLide()
        {
            return new MistaVSystemizaci {this}.GetLide();
        }

        ///<summary>
        /// Vrátí seznam os. čísel zaměstnanců a jejich osvobození
        /// </summary>
        /// <returns>Seznam os. čísel a osvobození</returns>
        public List<Tuple<decimal, short>> GetPomery()
        {
            return new MistaVSystemizaci {this}.GetPomery();
        }

        public List<radek_stromu> GetData()
        {
            return new MistaVSystemizaci {this}.GetData();
        }
    }

    public static class SystemizaceExtensions
    {
        public static MistoVSystemizaci ToMisto(this NVNode node)
        {
            return node == null ? null : new MistoVSystemizaci(node);
        }

        public static MistaVSystemizaci ToMista(this IEnumerable<NVNode> list)
        {
            return list == null ? null : new MistaVSystemizaci(list);
        }
    }
}

/*
 * Declares value types for a schema layout. NodeChlivek nests through a list of its own type to
 * form a tree, SchemaCara holds a float rectangle, and the Str-prefixed structs carry schema
 * parameters, rows, job relations and place links.
 */
using System;
using System.Collections.Generic;

namespace AlriDor.Systemizace
{
    /// <summary>
    /// Vpravo is 0 and so the default; Empty sits after the four directions at 4.
    /// </summary>
    public enum SmerCary { Vpravo = 0, Vlevo = 1, Nahoru = 2, Dolu = 3, Empty = 4 }
    /// <summary>
    /// A struct may hold a List of itself because the list is a reference. Child is null in a
    /// default node, and elements read from it are copies, so changes must be written back into the
    /// list.
    /// </summary>
    public struct NodeChlivek
    {
        public AlriDor.Data.NVNode Node;
        public List<NodeChlivek> Child;
        public SystemSchemaChlivek Chlivek;
    }
    public struct SchemaCara
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;
    }

    public struct Str_schema_init
    {
        public int Id_schema;
        public Boolean Prava;
        public Boolean PmVse;
        public int VychoziMisto;
        public decimal VychoziOsCislo;
        public Boolean VychoziMistoVyberem;
        public string SpecDatum;
    }

    public struct StrSystemSchemaParam
    {
        public System.DateTime Datum;
        public bool PodrizeneStromy;
        public int IdPracmista;
        public short Typ;
        public short PracmistUroven;       
        public int SirkaChlivku;
        public int PrvkuNa2urovni;
        public string Nadpis;
        /// <summary>
        /// Radky is null until assigned, as Child is above.
        /// </summary>
        public List<StrSystemSchemaRadek> Radky;
    }

    public struct StrSystemSchemaRadek
    {
        public short Poradi;
        public short Cislo;
    }

    public struct StrPracPom
    {
        public decimal OsCislo;
        public short CisloPom;
        public Int32 IdPracmista;
        public string CisPracmist;
        public string NazevPracmista;
        public string PracStr;
        public string NazPracStr;
        public string UzivDruh;
        public string SysDruh;
        public string VyznamDruh;
    }

    public struct StrPracMisto
    {
        public int IdMista;
        public int IdNadriz;
        public int Typ;
    }
}

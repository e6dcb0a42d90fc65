/*
 * Builds the parameter lists handed to SqlPrikaz calls. ParametryPrikazu is a List of VelmeZo
 * items with shortcut Add overloads and lookup by name. VelmeZo fixes each parameter's name,
 * value, direction and DbType when it is constructed. Every VelmeZo constructor funnels into the
 * one full constructor. That constructor swaps empty collections and null or DBNull values for a
 * supplied replacement, then either takes the given DbType or derives one from the runtime type of
 * the value. The VelmeZo subclasses only pin a DbType and, in their one-argument form, a fixed
 * parameter name, so callers such as DbTOdmeny can build lists without repeating types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using AlriDor.Extensions;

namespace AlriDor.Data
{
    /// <summary>
    /// Třída kolekce parametrů s dálším užitečnými použitími.
    /// </summary>
    public class ParametryPrikazu : List<VelmeZo>
    {
        public ParametryPrikazu() : base() { }

        /// <summary>
        /// With no type given, a null or DBNull hodnota makes the VelmeZo constructor throw,
        /// because there is neither a DbType nor an empty replacement to infer one from.
        /// </summary>
        public void Add(string nazev, object hodnota) { Add(new VelmeZo(nazev, hodnota)); }

        /// <summary>
        /// Both argument orders build the same parameter; the explicit type means a null value is
        /// accepted and stored as null instead of throwing.
        /// </summary>
        public void Add(string nazev, object hodnota, DbType typ) { Add(new VelmeZo(nazev, hodnota, typ)); }
        public void Add(string nazev, DbType typ, object hodnota) { Add(new VelmeZo(nazev, typ, hodnota)); }

        /// <summary>
        /// The lambda cannot bind to this string overload, so the call resolves to
        /// List&lt;T&gt;.Find. The match is exact and case-sensitive, the first of several
        /// same-named items wins, and null comes back when none matches.
        /// </summary>
        public VelmeZo Find(string nazev)
        {
            return this.Find(x => x.NazevParametru == nazev);
        }

        public object HodnotaParametru(string nazev)
        {
            // Returns null both for a missing name and for a parameter whose value is null, so
            // callers cannot tell these apart from the result.
            VelmeZo par = Find(nazev);

            if (par != null)
            {
                return par.HodnotaParametru;
            }

            return null;
        }
    }

    /// <summary>
    /// Třída pro definici parametru SQL příkazu.
    /// </summary>
    public class VelmeZo
    {
        /// <summary>
        /// Plný konstruktor.
        /// </summary>
        /// <param name="nazev">Název parametru.</param>
        /// <param name="hodnota">Hodnota parametru.</param>
        /// <param name="typ">Typ parametru.</param>
        /// <param name="direction">Směr parametru.</param>
        public VelmeZo(string nazev, object hodnota, object empty, DbType? typ, ParameterDirection direction)
        {
            this.NazevParametru = nazev;
            this.HodnotaParametru = hodnota;
            this.Empty = empty;
            this.Direction = direction;

            // Only an explicitly passed DateTime is narrowed to Date; a type inferred below from a
            // DateTime value goes through ToDbType and is not changed here.
            if (typ.HasValue && typ.Value == DbType.DateTime)
            {
                typ = DbType.Date;
            }

            // Pro naplnění DBNull pro kolekce - IEnumerable.
            if (HodnotaParametru as ICollection != null)
            {
                IEnumerator enumerator = (HodnotaParametru as ICollection).GetEnumerator();

                // Only the first MoveNext matters: a collection without elements counts as empty,
                // e.g. new int[0] with empty = DBNull.Value leaves HodnotaParametru as DBNull.
                if (enumerator.MoveNext() == false)
                {
                    if (Empty != null)
                    {
                        HodnotaParametru = Empty;
                    }
                }
            }
            else
            
            // Pro naplnění prázdné hodnoty - DBNull.
            if (HodnotaParametru == null || HodnotaParametru.Equals(DBNull.Value))
            {
                // Because of the else above, this branch runs only for values that are not
                // ICollection; a null or DBNull value is replaced by Empty when one was given,
                // otherwise it stays as it is.
                if (Empty != null)
                {
                    HodnotaParametru = Empty;
                }
            }

            // The check runs after the Empty substitution, so a null hodnota without typ is
            // allowed when a non-null empty replaced it. For example, hodnota null, empty 0 and no
            // typ give the value 0 and a Typ from ToDbType of Int32.
            if (typ.HasValue == false)
            {
                if (HodnotaParametru == null || HodnotaParametru.Equals(DBNull.Value))
                {
                    throw new Exception(string.Format("Při vytváření parametrů SQL příkazu došlo k tomu, " +
                                                      "že parametr '{0}' nabyl hodnoty null a zároveň nebyl nastaven 'DbType'. Není z čeho určit " +
                                                      "datový typ parametru, který je pro SQL příkaz povinný. " +
                                                      "Použijte takový konstruktor VelmeZo(), který nastavuje 'typ' nebo 'empty'", NazevParametru));
                }
            }

            // An explicit typ always wins; otherwise the type comes from ToDbType on the runtime
            // type of the value after any substitution.
            this.Typ = typ.HasValue ? typ.Value : ((HodnotaParametru != null) ? HodnotaParametru.GetType().ToDbType() : DbType.Object);
        }

        /// <summary>
        /// Zjednodušený konstruktor předpokládající vstupní směr.
        /// </summary>
        /// <param name="nazev"></param>
        /// <param name="hodnota"></param>
        public VelmeZo(string nazev, object hodnota) : this(nazev, hodnota, null, null, ParameterDirection.Input)
        {
        }

        /// <summary>
        /// Without a typ this form relies on empty: a null value together with a null empty still
        /// throws.
        /// </summary>
        public VelmeZo(string nazev, object hodnota, object empty) : this(nazev, hodnota, empty, null, ParameterDirection.Input)
        {
        }

        public VelmeZo(string nazev, object hodnota, DbType typ) : this(nazev, hodnota, null, typ, ParameterDirection.Input)
        {
        }

        public VelmeZo(string nazev, DbType typ, object hodnota) : this(nazev, hodnota, null, typ, ParameterDirection.Input)
        {
        }

        /// <summary>
        /// Typed form with a replacement used for null, DBNull or empty-collection values.
        /// </summary>
        public VelmeZo(string nazev, object hodnota, object empty, DbType typ) : this(nazev, hodnota, empty, typ, ParameterDirection.Input)
        {
        }

        /// <summary>
        /// Název parametru.
        /// </summary>
        public string NazevParametru
        { get; set; }

        /// <summary>
        /// Hodnota.
        /// </summary>
        public object HodnotaParametru
        { get; set; }

        /// <summary>
        /// Hodnota při prázdné hodnotě.
        /// </summary>
        public object Empty
        { get; set; }

        /// <summary>
        /// Směr parametru.
        /// </summary>
        public ParameterDirection Direction
        { get; set; }

        /// <summary>
        /// Typ hodnoty parametru.
        /// </summary>
        public DbType Typ
        { get; set; }
    }

    /// <summary>
    /// Each subclass below only fixes the DbType and passes Input direction with no empty
    /// replacement, so a null value is kept as null rather than throwing. The one-argument
    /// constructors also fix the parameter name, e.g. new VelmeZoOsCislo(5m) becomes parameter
    /// os_cislo of type Decimal.
    /// </summary>
    public class VelmeZoOsCislo : VelmeZo
    {
        public VelmeZoOsCislo(string nazev, object hodnota) : base(nazev, hodnota, null, DbType.Decimal, ParameterDirection.Input) { }

        public VelmeZoOsCislo(object hodnota) : base("os_cislo", hodnota, null, DbType.Decimal, ParameterDirection.Input) { }
    }

    public class VelmeZoIdPodniku : VelmeZo
    {
        public VelmeZoIdPodniku(string nazev, object hodnota) : base(nazev, hodnota, null, DbType.Int32, ParameterDirection.Input) { }

        public VelmeZoIdPodniku(object hodnota) : base("id_podniku", hodnota, null, DbType.Int32, ParameterDirection.Input) { }
    }

    public class VelmeZoCisloPom : VelmeZo
    {
        public VelmeZoCisloPom(string nazev, object hodnota) : base(nazev, hodnota, null, DbType.Int16, ParameterDirection.Input) { }

        public VelmeZoCisloPom(object hodnota) : base("cislo_pom", hodnota, null, DbType.Int16, ParameterDirection.Input) { }
    }

    public class VelmeZoPracStr : VelmeZo
    {
        public VelmeZoPracStr(string nazev, object hodnota) : base(nazev, hodnota, null, DbType.String, ParameterDirection.Input) { }

        public VelmeZoPracStr(object hodnota) : base("prac_str", hodnota, null, DbType.String, ParameterDirection.Input) { }
    }

    public class VelmeZoKod : VelmeZo
    {
        public VelmeZoKod(string nazev, object hodnota) : base(nazev, hodnota, null, DbType.Int32, ParameterDirection.Input) { }

        public VelmeZoKod(object hodnota) : base("kod", hodnota, null, DbType.Int32, ParameterDirection.Input) { }
    }

    public class VelmeZoCastka : VelmeZo
    {
        public VelmeZoCastka(string nazev, object hodnota) : base(nazev, hodnota, null, DbType.Decimal, ParameterDirection.Input) { }

        public VelmeZoCastka(object hodnota) : base("castka", hodnota, null, DbType.Decimal, ParameterDirection.Input) { }
    }

    public class VelmeZoDecimal : VelmeZo
    {
        public VelmeZoDecimal(string nazev, object hodnota) : base(nazev, hodnota, null, DbType.Decimal, ParameterDirection.Input) { }
    }

    public class VelmeZoString : VelmeZo
    {
        public VelmeZoString(string nazev, object hodnota) : base(nazev, hodnota, null, DbType.String, ParameterDirection.Input) { }
    }

    public class VelmeZoDny : VelmeZo
    {
        public VelmeZoDny(string nazev, object hodnota) : base(nazev, hodnota, null, DbType.Decimal, ParameterDirection.Input) { }

        public VelmeZoDny(object hodnota) : base("dny", hodnota, null, DbType.Decimal, ParameterDirection.Input) { }
    }

    public class VelmeZoHodiny : VelmeZo
    {
        public VelmeZoHodiny(string nazev, object hodnota) : base(nazev, hodnota, null, DbType.Decimal, ParameterDirection.Input) { }

        public VelmeZoHodiny(object hodnota) : base("hodiny", hodnota, null, DbType.Decimal, ParameterDirection.Input) { }
    }

    public class VelmeZoDatum : VelmeZo
    {
        /// <summary>
        /// Passes Date directly; the full constructor would narrow an explicit DateTime to Date
        /// anyway.
        /// </summary>
        public VelmeZoDatum(string nazev, object hodnota) : base(nazev, hodnota, null, DbType.Date, ParameterDirection.Input) { }

        public VelmeZoDatum(object hodnota) : base("datum", hodnota, null, DbType.Date, ParameterDirection.Input) { }
    }

    public class VelmeZoInt32 : VelmeZo
    {
        public VelmeZoInt32(string nazev, object hodnota) : base(nazev, hodnota, null, DbType.Int32, ParameterDirection.Input) { }
    }

    public class VelmeZoInt16 : VelmeZo
    {
        public VelmeZoInt16(string nazev, object hodnota) : base(nazev, hodnota, null, DbType.Int16, ParameterDirection.Input) { }
    }
}

/*
 * Declares the shared types for the data exchange: enums for the requested action, the entity kind
 * and the message severity. It also declares plain structs for one export change record, an
 * employee contract key and one processing message.
 */
using System;

namespace BelnoTro
{
    public enum Action
    {
        Select,
        Insert,
        Update,
        Delete,
    }

    public enum Entity
    {
        /// <summary>
        /// None is the first member, so it is the value of an Entity field that was never set.
        /// </summary>
        None,
        Employee,
        Department,
        Contract,
        ContractType,
        DepartmentType,
        JobTitle,
        WorkLoadType,
    }

    public enum ErrorList
    {
        Error,
        Varning,
    }

    public struct ExportData
    {
        public int? OsCislo;
        public short? Cislo_pom;
        public string Tabulka;
        public ServiceUtils.ExportItemStav Stav;
        public string Stare;
        public string Nove;
        public string Sloupec;
        public string Podminka;
    }

    public struct OsobaData
    {
        public int? OsCislo;
        public Int16? CisloPom;
        public int? IDPracMist;
    }

    public struct RetZprac
    {
        public ErrorList MessageType;
        public string Message;
    }
}

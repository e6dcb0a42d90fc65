using System;
using System.Collections.Generic;
using AlriDor.Data;
using System.Data;

namespace AlriDor.PriveNor.Pickslist
{
    /// <summary>
    /// Podpora pro práci s předdefinovanými číslníkovými hodnotami.
    /// </summary>
    /// <remarks>
    /// Pickslist může mít 3 charakteristické hodnoty
    ///1) Existující - <see cref="DbTable"/> a <see cref="DbDataColumn"/>. 
    ///2) Předdefinovaný - <see cref="ListOfValues"/>.
    ///   Samotné <see cref="DbTable"/> a <see cref="DbDataColumn"/> nějlze použit pro kontrolu hodnot a to z důvodu
    ///   internacionalizace (texty jsou jen v KS.exe nikoli ale v databázi).
    /// 3) Zakomponované v existujícím - <see cref="ListOfValues"/> a <see cref="DbTable"/> a <see cref="DbDataColumn"/>.
    /// </remarks>
    public abstract class Pickslist
    {
        public abstract List<string> ListOfValues { get; }
        public abstract string DbTable { get; }
        public abstract string DbDataColumn { get; }
        public abstract string DbSqlCondition { get; }

        protected virtual bool IsValid(Item aItem)
        {
            return IsValid(aItem.DbValue); 
        }

        public virtual bool IsValid(object aValue)
        {
            if (aValue == null)
            {
                //Záznam nemusí být definován.
                return true;
            }
            
            if (string.IsNullOrEmpty(DbDataColumn) == false)
            {
                //Může to být existující číselníková sekvence v databázi.
                string sql = "SELECT count(*) FROM " + DbTable + " WHERE " + DbDataColumn + " = " + SqlPrikaz.ValueToString(aValue);
                if (string.IsNullOrEmpty(DbSqlCondition) == false)
                {
                    sql += " AND " + DbSqlCondition;
                }
                if (SqlPrikaz.ExecuteScalarInt32(sql, 0) > 0)
                {
                    return true;
                }
            }

            if (ListOfValues != null && ListOfValues.Count > 0)
            {
                string value = aValue.ToString();
                if (ListOfValues.Contains(value))
                {
                    return true;
                }
            }

            return false;
        }

        public void CheckValidity(Item aItem)
        {
            if (!IsValid(aItem))
            {
                throw new ItemException(aItem, string.Format("Hodnota: {0}. Není hodnota číselníku.", aItem.DbValue == null ? "NULL" : aItem.DbValue), ErrCode.DataException);
            }
        }
    }
}

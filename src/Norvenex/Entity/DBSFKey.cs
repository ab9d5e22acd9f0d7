/*
 * Attribute holding a foreign-key description: target table name, column, and an optional reverse
 * name that defaults to null.
 */
using System;
using UnityEngine;

namespace Norvenex.Entity
{
    public class DBSFKey: Attribute
    {
        public string table_name;
        public string col;
        public string revers_name;
        public DBSFKey(string table_name,string col, string revers_name=null)
        {
            this.table_name = table_name;
            this.col = col;
            this.revers_name = revers_name;
        }
    }
}

/*
 * Two attributes for entity fields. DbName sets the column name and an optional type conversion
 * used by getDataBaseRow. ChoicesFrom's argument is not stored, so it cannot be read back through
 * reflection.
 */
using System;
using UnityEngine;
namespace Norvenex.Entity
{
    public class ChoicesFromAttribute : Attribute
    {
        public ChoicesFromAttribute(string v)
        {
        }
    }

    
}
namespace Norvenex.Entity
{
    public class DbName : Attribute
    {
        public enum DbType
        {
            Int = 1
        }
        public string name;
        public DbType? dbType;
        /// <summary>
        /// A null name makes getDataBaseRow derive the column from the field name in snake_case.
        /// </summary>
        public DbName(string v=null)
        {
            name = v;
        }
        public DbName(string v,DbType dbType)
        {
            name = v;
            this.dbType = dbType;
        }
    }
}

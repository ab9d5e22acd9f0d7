/*
 * Models an achievement record whose fields are tagged [DbName], including a private list of
 * Condition objects, each holding one integer parm beside a Type enum whose only value is
 * GameNumber.
 */
using System;
using System.Collections.Generic;
using LZ4;
using Newtonsoft.Json;
using UnityEngine;

namespace Norvenex.Entity
{
    public class Achivment : BaseEntity
    {
        [DbName]
        public int id;
        [DbName]
        public int name;
        [DbName]
        public string title;
        [DbName]
        public string body;
        [DbName]
        public int gem;

        /// <summary>
        /// Initialized empty, so it is never null by default.
        /// </summary>
        [DbName]
        private List<Condition> conditions = new List<Condition>();

        public class Condition
        {
            public enum Type
            {
                GameNumber = 1
            }
            public int parm;
        }
    }
}

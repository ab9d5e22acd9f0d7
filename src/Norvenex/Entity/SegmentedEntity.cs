/*
 * Common publishing and targeting columns for entities shown to chosen user segments, branches and
 * client version ranges. createdAt has no DbName, so getDataBaseRow never writes it.
 */
using System;
using UnityEngine;


namespace Norvenex.Entity
{
    public class SegmentedEntity: BaseEntity
    {
        
        [DbName]
        public bool published; // published
        [DbName]
        public DateTime publishDate; // publish_date
        [DbName]
        public DateTime expiryDate; // expiry_date
        [ChoicesFrom("app.versions")]
        [DbName("min_version")]
        public string minVersion;
        [ChoicesFrom("app.versions")]
        [DbName("max_version")]
        public string maxVersion;
        [DbName]
        public MySet<string> segments;
        [ChoicesFrom("Branch")]
        [DbName]
        public MySet<string> branchs;
        public DateTime createdAt;

    }
}

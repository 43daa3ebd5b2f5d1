/*
 * Maps the SQLite table Cache: one row per unique string key, holding a string value and the time
 * it expires in expire_at.
 */
using System;
using SQLite;
using Newtonsoft.Json;
using PCLStorage;
using BraneTro.Models.Response;

namespace BraneTro.Models.ORM
{
    [Table("Cache")]
    public class Cache
    {
        [PrimaryKey]
        [Unique]
        [Column("key")]
        public string Key { get; set; }

        [Column("value")]
        public string Value { get; set; }

        [Column("expire_at")]
        public DateTime ExpireAt { get; set; }
    }
}

/*
 * Maps the SQLite table Setting, holding one string value per unique string key.
 */
using SQLite;

namespace BraneTro.Models.ORM
{
    [Table("Setting")]
    public class Setting
    {
        [Unique]
        [Column("key")]
        [PrimaryKey]
        public string Key { get; set; }

        [Column("value")]
        public string Value { get; set; }
    }
}

/*
 * A one-row SQLite table, stored with Id 0, that holds the offline store's sync times, database
 * name and outlet.
 */
using System;
using SQLite;

namespace BraneTro
{
    public class OrderingMetadata
    {
        public DateTime LastStockOrderSync { get; set; }
        public DateTime LastTemplateSync { get; set; }
        public DateTime LastSupplierSync { get; set; }
        public DateTime LastFullSync { get; set; }
        public string DatabaseName { get; set; }
        public string OutletId { get; set; }

        [PrimaryKey]
        public int Id { get; set; }

    }
}

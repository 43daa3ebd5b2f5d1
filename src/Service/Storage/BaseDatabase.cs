/*
 * Gives subclasses generic get, insert-or-replace and delete by key over a local SQLite file
 * through SQLite-net. Each call first awaits the file path. Then, under one static lock, it opens
 * a fresh connection, makes sure the table for T exists, runs the operation and closes the
 * connection in a finally block. Failures are swallowed: Get returns default(T), and Set and
 * Remove return false.
 */
using BraneTro.Models.ORM;
using SQLite;
using System;
using System.Threading.Tasks;

namespace BraneTro.Service.Storage
{
    public abstract class BaseDatabase
    {
        protected string tableName = "";

        private SQLiteConnection _db;

        private string _filePath;

        /// <summary>
        /// One lock for every database call, so a call never uses or closes another's connection.
        /// </summary>
        private static readonly object locker = new object();

        /// <summary>
        /// Any exception from the lookup yields default(T), so a failed read and an absent row look
        /// the same to the caller.
        /// </summary>
        public async Task<T> Get<T>(String key) where T : new()
        {
            // Awaited before the lock because C# does not allow await inside a lock block.
            await EnsureConnection();

            lock (locker)
            {
                _db = _db ?? new SQLiteConnection(_filePath, true);
                CheckTable<T>();
                try
                {
                    return _db.Get<T>(key);
                }
                catch (Exception)
                {
                    return default(T);
                }
                finally
                {
                    // Closing and nulling in finally means the next call always opens its own
                    // connection, even after an exception.
                    _db.Close();
                    _db = null;
                }
            }
        }

        public async Task<Boolean> Set<T>(T entity)
        {
            await EnsureConnection();

            lock (locker)
            {
                _db = _db ?? new SQLiteConnection(_filePath, true);
                CheckTable<T>();
                try
                {
                    _db.InsertOrReplace(entity);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
                finally
                {
                    _db.Close();
                    _db = null;
                }
            }
        }

        public async Task<Boolean> Remove<T>(String key)
        {
            await EnsureConnection();

            lock (locker)
            {
                _db = _db ?? new SQLiteConnection(_filePath, true);
                CheckTable<T>();
                try
                {
                    _db.Delete<T>(key);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
                finally
                {
                    _db.Close();
                    _db = null;
                }
            }
        }

        /// <summary>
        /// Must be called with _db already open. It re-enters locker, which works because Monitor
        /// locks are reentrant on the thread that holds them.
        /// </summary>
        protected void CheckTable<T>()
        {
            lock (locker)
            {
                // Creates the table only when no columns are found under tableName.
                if (_db.GetTableInfo(tableName).Count == 0)
                {
                    _db.CreateTable<T>();
                }
            }
        }

        protected async Task EnsureConnection()
        {
            // The connection itself is opened under the lock; the second argument tells SQLite-net
            // to store DateTime values as ticks.
            _filePath = await LocalData.GetFilePath();
        }
    }
}

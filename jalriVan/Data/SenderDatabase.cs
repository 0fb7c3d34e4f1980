/*
 * Stores Sender records in a SQLite file through an asynchronous connection, creating the table on
 * construction and offering list, lookup, save and delete tasks.
 */
using jalriVan.Models;
using SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace jalriVan.Data
{
    public class SenderDatabase
    {
        readonly SQLiteAsyncConnection _database;

        public SenderDatabase (string dbPath)
        {
            _database = new SQLiteAsyncConnection(dbPath, true);
            // Wait blocks the constructor until the table exists, so later queries never run
            // against a missing table.
            _database.CreateTableAsync<Sender>().Wait();
        }

        public Task<List<Sender>> GetSendersAsync()
        {
            return _database.Table<Sender>().ToListAsync();
        }

        public Task<Models.Sender> GetSenderAsync(int id)
        {
            return _database.Table<Sender>()
                            .Where(i => i.Id == id)
                            .FirstAsync();
        }

        public Task<int> SaveSenderAsync(Sender sender)
        {
            // An Id of zero marks a record not yet stored, so it is inserted and gets an
            // auto-incremented key; any other Id updates the existing row.
            if (sender.Id != 0)
            {
                return _database.UpdateAsync(sender);
            }
            else
            {
                return _database.InsertAsync(sender);
            }
        }

        public Task<int> DeleteSenderAsync(Sender sender)
        {
            return _database.DeleteAsync(sender);
        }
    }
}

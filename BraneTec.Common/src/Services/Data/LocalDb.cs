/*
 * Stores the app's local data in one SQLite file in the local application data folder, through
 * sqlite-net's async connection. It holds a single user profile, plus parameter and control sets
 * that are replaced wholesale on save, and event rows that are pruned by age. The constructor
 * opens the file and blocks until all four tables exist, and CleanDb deletes and rebuilds the
 * file. Most methods catch every exception and report failure through the return value (-1, 0,
 * null or an empty object) rather than throwing.
 */
using BraneTec.Common.Models;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using SQLite;

namespace BraneTec.Common.Services.Data
{
    public class LocalDb : IDatabaseService
    {
        /// <summary>
        /// CleanDb replaces this connection, so every method reads it at call time.
        /// </summary>
        SQLiteAsyncConnection _database { get; set; }
        readonly string Tag = "LocalDb";

        public LocalDb()
        {
            _database =
                new SQLiteAsyncConnection(Path.Combine(
                        Environment.GetFolderPath(
                            Environment.SpecialFolder.LocalApplicationData),
                        "LocalDb.db3"),
                    true);

            // Wait blocks the constructing thread until each table exists, so calls made right
            // after construction find all four tables.
            _database.CreateTableAsync<UserProfile>().Wait();
            _database.CreateTableAsync<ApplicationParameters>().Wait();
            _database.CreateTableAsync<ApplicationControlSet>().Wait();
            _database.CreateTableAsync<EventInfo>().Wait();
        }

        public async Task<int> CleanDb()
        {
            var ret = 1;
            try
            {
                // The connection is closed before the file is deleted, then a fresh connection
                // recreates empty tables; any failure along the way yields -1, success 1.
                await _database.CloseAsync();
                File.Delete(Path
                    .Combine(Environment.GetFolderPath(
                            Environment.SpecialFolder.LocalApplicationData),
                        "LocalDb.db3"));

                _database =
                    new SQLiteAsyncConnection(Path.Combine(
                            Environment.GetFolderPath(
                                Environment.SpecialFolder.LocalApplicationData),
                            "LocalDb.db3"),
                        true);

                await _database.CreateTableAsync<UserProfile>();
                await _database.CreateTableAsync<ApplicationParameters>();
                await _database.CreateTableAsync<ApplicationControlSet>();
                await _database.CreateTableAsync<EventInfo>();
            }
            catch (Exception e)
            {
                ret = -1;
            }

            return ret;
        }

        public async Task<UserProfile> GetPersonAsync()
        {
            try
            {
                // Returns null when the table is empty; only an exception yields a new empty
                // UserProfile, so callers must handle both.
                var person = await _database.Table<UserProfile>()
                    .FirstOrDefaultAsync(); //Чтение данных / Но может быть таблица не создана, считается ошибкой

                return person;
            }
            catch (Exception e)
            {
                return new UserProfile();
            }
        }

        public async Task<UserProfile> GetPersonAsync(Guid id)
        {
            // Unlike the parameterless overload this one catches nothing, so a database error
            // reaches the caller; no match gives null.
            var tableInfo = await _database.Table<UserProfile>().
                Where(i => i.PersonCode == id).FirstOrDefaultAsync();

            return tableInfo;
        }

        public async Task<int> SavePersonAsync(UserProfile person)
        {
            try
            {
                var id = person.PersonCode;
                // A profile with an empty PersonCode is refused with 0 and leaves the stored one
                // untouched.
                if (id.Equals(default)) return 0;

                // The old row is removed before the insert, so the table keeps one profile and the
                // result is the insert count, 1, or -1 on failure.
                await _database.DeleteAllAsync<UserProfile>();
                
                var insert = await _database.InsertAsync(person);

                return insert;
            }
            catch (Exception e)
            {
                return -1;
            }
        }

        async Task<int> DeleteAllPersonAsync()
        {
            var ret = await _database.DeleteAllAsync<UserProfile>();

            return ret;
        }

        public async Task<List<ApplicationParameters>> GetApplicationParametersAsync()
        {
            try
            {
                var styleSet =
                    await _database.Table<ApplicationParameters>().ToListAsync();

                return styleSet;
            }
            catch (Exception e)
            {
                return new List<ApplicationParameters>();
            }
        }

        public async Task<List<ApplicationControlSet>> GetApplicationControlSetAsync()
        {
            try
            {
                var controlSet =
                    await _database.Table<ApplicationControlSet>().ToListAsync();

                return controlSet;
            }
            catch (Exception e)
            {
                return new List<ApplicationControlSet>();
            }
        }

        public async Task<int> SaveApplicationParametersAsync(
            List<ApplicationParameters> styleSet)
        {
            try
            {
                // Delete first, then insert the whole list and return the inserted row count; a
                // failure after the delete returns -1 with the old rows already gone.
                await DeleteApplicationParametersAsync().ConfigureAwait(true);

                var putData =
                    await _database.InsertAllAsync(styleSet);

                return putData;
            }
            catch (Exception e)
            {
                return -1;
            }
        }

        async Task<int> DeleteApplicationParametersAsync()
        {
            var ret = await _database.DeleteAllAsync<ApplicationParameters>();

            return ret;
        }

        public async Task<int> SaveApplicationControlSetAsync(
            List<ApplicationControlSet> controlSet)
        {
            try
            {
                // Same delete-then-insert order as the parameter save, applied to control sets.
                await DeleteApplicationControlSetAsync().ConfigureAwait(true);

                var putData =
                    await _database.InsertAllAsync(controlSet);

                return putData;
            }
            catch (Exception e)
            {
                return -1;
            }
        }

        async Task<int> DeleteApplicationControlSetAsync()
        {
            var ret = await _database.DeleteAllAsync<ApplicationControlSet>();

            return ret;
        }

        public async Task<int> SaveEventAsync(EventInfo row)
        {
            try
            {
                // Events whose InsertDate is seven or more days old are pruned before each write:
                // a row inserted eight days ago is deleted while one from six days ago stays.
                await CheckEventAge();
                // Replaces an existing row with the same primary key instead of failing on a
                // duplicate.
                var ret = await _database.InsertOrReplaceAsync(row);

                return ret;
            }
            catch (Exception e)
            {
                return -1;
            }
        }

        public async Task<EventInfo> GetEventAsync(Guid id)
        {
            try
            {
                // Returns null both when no event matches and on a read error.
                var setObjInfo = await _database.Table<EventInfo>()
                    .Where(i => i.EventId.Equals(id)).FirstOrDefaultAsync();

                return setObjInfo;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public async Task<List<EventInfo>> GetAllEventAsync()
        {
            try
            {
                // Sorted by EventId descending; null, not an empty list, signals a read error.
                var allItems = await _database.Table<EventInfo>()
                    .OrderByDescending(i => i.EventId)
                    .ToListAsync();

                return allItems;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public async Task<int> GetEventCounterAsync()
        {
            try
            {
                // Counts only rows whose Status is true; an error reports 0, the same as no such
                // rows.
                var count = await _database.Table<EventInfo>()
                    .CountAsync(i => i.Status);

                return count;
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        public async Task<int> RemoveEventAsync(Guid id)
        {
            try
            {
                // Returns the number of deleted rows, 0 when the id is absent, -1 on error.
                var count = await _database.Table<EventInfo>()
                    .DeleteAsync(d => d.EventId.Equals(id));

                return count;
            }
            catch (Exception e)
            {
                return -1;
            }
        }

        async Task CheckEventAge()
        {
            // Failures are swallowed so a failed prune never blocks the insert in SaveEventAsync.
            try
            {
                // The cutoff uses UTC, so InsertDate has to be written in UTC for the seven-day
                // window to hold.
                var ageTime = DateTime.UtcNow.AddDays(-7);

                await _database.Table<EventInfo>()
                    .DeleteAsync(d => d.InsertDate <= ageTime);

            }
            catch (Exception e)
            {

            }
        }
    }
}

/*
 * Wraps a SQLite-net async connection so it can be used in a using block: the constructors pass
 * their arguments straight to the base class, and Dispose starts CloseAsync without waiting for
 * it.
 */
using System;
using SQLite;

namespace NodeV2.Services.Data
{
    public class CustomLocalSQLiteAsyncConnection : SQLiteAsyncConnection, IDisposable
    {
        public CustomLocalSQLiteAsyncConnection(string databasePath, bool storeDateTimeAsTicks = true) : base(databasePath, storeDateTimeAsTicks)
        {
        }

        public CustomLocalSQLiteAsyncConnection(string databasePath, SQLiteOpenFlags openFlags, bool storeDateTimeAsTicks = true) : base(databasePath, openFlags, storeDateTimeAsTicks)
        {
        }
            
        public async void Dispose()
        {
            await CloseAsync();
        }
    }
}

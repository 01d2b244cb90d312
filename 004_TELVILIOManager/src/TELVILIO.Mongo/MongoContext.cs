/*
 * Lazily builds one MongoDB database handle from app settings, shares it across the process, and
 * gives out collections from it.
 */
using MongoDB.Driver;
using System;
using System.Configuration;

namespace TELVILIO.Mongo
{
    public static class MongoContext
    {
        private static IMongoDatabase _database;
        private static readonly object _lock = new object();

        public static IMongoDatabase Database
        {
            get
            {
                // Once the handle is set, this path returns it without taking the lock.
                if (_database != null)
                    return _database;

                lock (_lock)
                {
                    // This second check inside the lock stops two threads that passed the first
                    // check together from each building a client.
                    if (_database == null)
                    {
                        var connectionString = ConfigurationManager.AppSettings["MongoConnection"];
                        // When the MongoDatabase setting is missing, the database name is
                        // TELVILIO.
                        var databaseName = ConfigurationManager.AppSettings["MongoDatabase"] ?? "TELVILIO";

                        _database = new MongoClient(connectionString).GetDatabase(databaseName);
                    }
                    return _database;
                }
            }
        }

        public static IMongoCollection<T> GetCollection<T>(string name)
        {
            return Database.GetCollection<T>(name);
        }
    }
}

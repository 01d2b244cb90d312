/*
 * Generic async create, read, replace and delete, plus paging, over one MongoDB collection whose
 * name each subclass passes to the constructor; the collection comes from the shared MongoContext
 * handle.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using TELVILIO.Mongo.Entities;

namespace TELVILIO.Mongo.Repositories
{
    public abstract class BaseRepository<T> where T : BaseEntity
    {
        protected readonly IMongoCollection<T> collection;

        protected BaseRepository(string collectionName)
        {
            collection = MongoContext.GetCollection<T>(collectionName);
        }

        public async Task<T> Create(T entity)
        {
            await collection.InsertOneAsync(entity);
            return entity;
        }

        public async Task<T> GetById(string id)
        {
            // Ids stored as ObjectId can never match a malformed string, so such an id returns
            // null without a query.
            if (!ObjectId.TryParse(id, out _))
                return null;

            return await collection.Find(c => c.Id == id).FirstOrDefaultAsync();
        }

        public async Task<T> GetById(string id, int memberId)
        {
            if (!ObjectId.TryParse(id, out _))
                return null;

            // Returns null as well when the document exists but has a different MemberID.
            return await collection.Find(c => c.Id == id && c.MemberID == memberId).FirstOrDefaultAsync();
        }

        public async Task<bool> Update(string id, T entity)
        {
            // The id is set on the entity so that the replacement keeps the key; the result is
            // true when a document matched, even if no field changed.
            entity.Id = id;
            var result = await collection.ReplaceOneAsync(c => c.Id == id, entity);
            return result.MatchedCount > 0;
        }

        public async Task<bool> Delete(string id)
        {
            var result = await collection.DeleteOneAsync(c => c.Id == id);
            return result.DeletedCount > 0;
        }

        public List<T> GetPaged(Expression<Func<T, bool>> where, int memberId, int skip, int take, out int total, out int filtered)
        {
            // total counts the member's documents, while filtered counts by where alone, so
            // documents of other members are included unless where tests MemberID.
            total = (int)collection.CountDocuments(c => c.MemberID == memberId);
            filtered = (int)collection.CountDocuments(where);

            // Newest CreatedDate first; with skip 20 and take 10 this returns the 21st to 30th
            // match.
            return collection.Find(where).SortByDescending(c => c.CreatedDate).Skip(skip).Limit(take).ToList();
        }
    }
}

/*
 * Base for the Mongo document types: a string Id stored as an ObjectId, plus nullable member and
 * audit fields that the repositories filter and sort on.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization.IdGenerators;
using System;

namespace TELVILIO.Mongo.Entities
{
    /// <summary>
    /// Stored fields with no matching property are skipped on read, so deserialization does not
    /// fail on them.
    /// </summary>
    [BsonIgnoreExtraElements]
    public abstract class BaseEntity
    {
        /// <summary>
        /// On insert, StringObjectIdGenerator fills a null or empty Id with a new ObjectId string.
        /// </summary>
        [BsonId(IdGenerator = typeof(StringObjectIdGenerator))]
        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }
        public int? MemberID { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? CreatedDate { get; set; }
        public int? UpdatedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}

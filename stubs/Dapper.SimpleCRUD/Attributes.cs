// Replacement for the attributes of Dapper.SimpleCRUD and Dapper.Contrib (not served here) that the
// TELVILIO.Addon models carry: [Key] (also written Dapper.Key, Dapper.Contrib.Extensions.KeyAttribute, DC.Key).
// SimpleCRUD finds attributes by their type name, so either one marks the key.
using System;

namespace Dapper
{
    [AttributeUsage(AttributeTargets.Property)]
    public class KeyAttribute : Attribute
    {
    }
}

namespace Dapper.Contrib.Extensions
{
    [AttributeUsage(AttributeTargets.Property)]
    public class KeyAttribute : Attribute
    {
    }
}

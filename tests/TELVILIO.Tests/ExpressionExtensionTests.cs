/*
 * Unit tests for the TELVILIO.Common.Extension helpers, run through LINQ to Objects on three
 * in-memory rows with no server. They cover filter lists turned into predicate expressions, And/Or
 * composition, ordering by a sort string, LIKE escaping and WIB time formatting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Models;
using Xunit;

namespace TELVILIO.Tests
{
    public class ExpressionExtensionTests
    {
        public class Row
        {
            public long CabangID { get; set; }
            public string Nama { get; set; }
            public DateTime? Tanggal { get; set; }
        }

        /// <summary>
        /// IDs 1 to 3 on consecutive days of May 2024, at 08:00, 09:00 and 10:00.
        /// </summary>
        private static readonly List<Row> Rows = new List<Row>
        {
            new Row { CabangID = 1, Nama = "Cabang Bandung", Tanggal = new DateTime(2024, 5, 1, 8, 0, 0) },
            new Row { CabangID = 2, Nama = "Cabang Jakarta", Tanggal = new DateTime(2024, 5, 2, 9, 0, 0) },
            new Row { CabangID = 3, Nama = "Cabang Bogor", Tanggal = new DateTime(2024, 5, 3, 10, 0, 0) }
        };

        /// <summary>
        /// The expression from ToExpression is applied with Where on AsQueryable, and the matching
        /// IDs come back in list order.
        /// </summary>
        private static List<long> Apply(List<ApiRequestFilter> filters)
        {
            var where = filters.ToExpression<Row>();
            return Rows.AsQueryable().Where(where).Select(r => r.CabangID).ToList();
        }

        [Fact]
        public void FiltersOnNumberTextAndDateAreJoinedWithAnd()
        {
            // CabangID >= 2 keeps rows 2 and 3, and Nama contains "Jakarta" keeps row 2. Joined
            // with AND, only 2 is left.
            Assert.Equal(new long[] { 2 }, Apply(new List<ApiRequestFilter>
            {
                new ApiRequestFilter { Field = "CabangID", Operator = ">=", Value = 2L },
                new ApiRequestFilter { Field = "Nama", Operator = "contains", Value = "Jakarta" }
            }));
            // Row 1 is stored at 08:00 but the filter value is midnight, so the test requires "="
            // on a date to match the whole day.
            Assert.Equal(new long[] { 1 }, Apply(new List<ApiRequestFilter>
            {
                new ApiRequestFilter { Field = "Tanggal", Operator = "=", Value = new DateTime(2024, 5, 1) }
            }));
        }

        [Fact]
        public void EmptyOrValuelessFiltersGiveNoExpression()
        {
            // Both an empty list and a list whose only filter has a null Value give null rather
            // than an always-true expression.
            Assert.Null(new List<ApiRequestFilter>().ToExpression<Row>());
            Assert.Null(new List<ApiRequestFilter> { new ApiRequestFilter { Field = "Nama", Operator = "=", Value = null } }.ToExpression<Row>());
        }

        [Theory]
        [InlineData("Nama; DROP", "=")]
        [InlineData("Nama", "LIKE")]
        public void InvalidFieldOrOperatorIsRefused(string field, string op)
        {
            // A field name with a semicolon and space, and an operator outside the accepted set,
            // must each throw ArgumentException.
            var filters = new List<ApiRequestFilter> { new ApiRequestFilter { Field = field, Operator = op, Value = "x" } };
            Assert.Throws<ArgumentException>(() => filters.ToExpression<Row>());
        }

        [Fact]
        public void AndOrComposeAndOrderByFollowsTheSortText()
        {
            System.Linq.Expressions.Expression<Func<Row, bool>> first = r => r.CabangID == 1;
            var either = first.Or(r => r.CabangID == 3);
            var both = first.And(r => r.Nama.Contains("Bandung"));
            // "either" matches rows 1 and 3, and "CabangID desc" orders them 3, 1. A sort on a
            // property Row lacks must throw ArgumentException.
            Assert.Equal(new long[] { 3, 1 }, Rows.AsQueryable().Where(either).OrderBy("CabangID desc").Select(r => r.CabangID).ToList());
            Assert.Single(Rows.AsQueryable().Where(both));
            Assert.Throws<ArgumentException>(() => Rows.AsQueryable().OrderBy("Tidak asc"));
        }

        [Fact]
        public void EncodeForLikeEscapesTheWildcards()
        {
            // The % and [ characters are each wrapped in brackets, ] stays as it is, and the whole
            // text is wrapped in % for a contains match.
            Assert.Equal("%50[%] [[]promo]%", "50% [promo]".EncodeForLike());
        }

        [Fact]
        public void WibIsSevenHoursAheadOfUtc()
        {
            // 20:30 plus seven hours is 03:30 on the next day. The default format ends in " WIB",
            // while a given format adds no suffix.
            Assert.EndsWith("03:30 WIB", DateTimeExtension.GetWib(new DateTime(2024, 5, 1, 20, 30, 0)));
            Assert.Equal("2024-05-02 03:30", DateTimeExtension.GetWib(new DateTime(2024, 5, 1, 20, 30, 0), "yyyy-MM-dd HH:mm"));
        }
    }
}

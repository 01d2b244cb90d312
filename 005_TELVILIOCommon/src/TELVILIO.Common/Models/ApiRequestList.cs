/*
 * Paging, keyword, sorting and filter options of a list request.
 */
using System.Collections.Generic;

namespace TELVILIO.Common.Models
{
    public class ApiRequestList
    {
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public int Skip
        {
            // PageIndex counts from 1: page 3 with size 10 skips 20 rows, and 0 or a negative
            // index skips none.
            get { return PageIndex > 0 ? (PageIndex - 1) * PageSize : 0; }
        }
        public string Keyword { get; set; }
        public string SubKeyword { get; set; }
        public string SortCol { get; set; }
        public string SortDir { get; set; }
        public List<ApiRequestFilter> Filters { get; set; }
        public List<ApiRequestFilter> CustomFilters { get; set; }
        public List<int> StatusIds { get; set; }
        public bool IncSummaryPaket { get; set; }
        public bool IncKuotaReserved { get; set; }
    }
}

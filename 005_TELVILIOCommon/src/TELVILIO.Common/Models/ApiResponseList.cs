/*
 * One page of records with both the unfiltered and the filtered totals, matching the out values of
 * GetByKeyword and GetPaged.
 */
using System.Collections.Generic;

namespace TELVILIO.Common.Models
{
    public class ApiResponseList<T>
    {
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public int TotalRecords { get; set; }
        public int TotalRecordsFiltered { get; set; }
        public List<T> Records { get; set; }
    }
}

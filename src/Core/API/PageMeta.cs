/*
 * Plain holder for paging figures: total count, offset, limit and the row range of one page.
 */
namespace JalvaLix.Core.API
{
    public class PageMeta
    {
        public PageMeta() { }

        public int TotalRecords { get; set; }
        public int Offset { get; set; }
        public int Limit { get; set; }
        public int StartRow { get; set; }
        public int EndRow { get; set; }
    }
}

using System.Collections.Generic;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.API
{
    /// <summary>
    /// One page of the board list; the last page has PageMeta.EndRow equal to TotalRecords.
    /// </summary>
    public class BoardLiteReponse
    {
        public BoardLiteReponse() { }

        public List<BoardLite> Boards { get; set; }
        public PageMeta PageMeta { get; set; }
    }
}

/*
 * Short board summary that carries the user's role and last view time, plus an Empty entry.
 */
using System;
using System.Diagnostics;

namespace JalvaLix.Core.Domain
{
    [DebuggerDisplay("[{Id}] {Title}")]
	public class BoardLite : IId<long>
	{
        public BoardLite()
		{
		}

	    /// <summary>
	    /// Empty has Id 0 and the localized boards title; as one shared instance with public
	    /// setters, any change to it shows wherever Empty is read.
	    /// </summary>
	    public static readonly BoardLite Empty = new BoardLite
	                                                 {
	                                                     Id = 0,
	                                                     Title = Strings.BoardsTitle
	                                                 };

	    public long Id { get; set; }
        
        public string Title { get; set; }
        
        public string Description { get; set; }

        public RoleType BoardRole { get; set; }

        public DateTime LastViewedUtc { get; set; }
    }
}

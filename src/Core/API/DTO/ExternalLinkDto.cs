/*
 * Plain data holder for a link with a display label and URL.
 */
namespace JalvaLix.Core.API.DTO
{
	public class ExternalLinkDto
	{
		public ExternalLinkDto()
		{
		}

		public string label { get; set; }
		public string url { get; set; }
	}
}

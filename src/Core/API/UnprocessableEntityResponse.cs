/*
 * Plain data holder for an error response with a type, message and free-form JSON data; the two
 * constants name type values.
 */
using ServiceStack.Text;

namespace JalvaLix.Core.API
{
	public class UnprocessableEntityResponse
	{
		public const string WIP_USER = "wipUser";
		public const string WIP_LANE = "wipLane";

		public UnprocessableEntityResponse()
		{
		}

		public string type { get; set; }
		public string message { get; set; }
		public JsonObject data { get; set; }
	}
}

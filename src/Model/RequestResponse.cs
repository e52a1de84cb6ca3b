/*
 * Holds a request outcome: an error code with JSON data or a binary stream.
 */
using Newtonsoft.Json.Linq;
using System.IO;

namespace readit.Model
{
	public class RequestResponse
	{
		public int ErrorCode { get; set; }
		public JObject Data { get; set; }
		public Stream BinaryData { get; set; }

		public RequestResponse() { }
	}
}

using System.IO;
using ServiceStack;
using ServiceStack.Text;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Utility {

	public static class ObjectSerializer {

		/// <summary>
		/// Serializes to JSON bytes using the static type T, so the stored shape follows the
		/// declared type rather than the runtime type.
		/// </summary>
		public static byte[] SerializeObject<T> (this T value) {
			var stream = new MemoryStream();
			JsonSerializer.SerializeToStream<T>(value, stream);
			return stream.ToArray();
		}

		public static T DeserializeObject<T>(this IBlobValue blob) where T : new() {
			// A null blob or an empty byte array reads back as default(T), which is null for
			// reference types.
			if (blob == null || blob.Value.Length == 0)
				return default(T);
			var stream = new MemoryStream(blob.Value);
			return JsonSerializer.DeserializeFromStream<T>(stream);
		}

		/// <summary>
		/// A deep copy made by a JSON round trip, so members left out of the JSON (IgnoreDataMember,
		/// read-only) are not copied.
		/// </summary>
		public static T Copy<T>(this T value) {
			return JsonSerializer.DeserializeFromString<T>(JsonSerializer.SerializeToString(value));
		}

		public static string ToJsonOrEmptyString(this object obj) {
			return obj == null ? string.Empty : obj.ToJson();
		}
	}
}

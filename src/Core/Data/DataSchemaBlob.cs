/*
 * Binds ValueBlob to DataSchema for a single value, adding no members.
 */
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Data
{
	public class DataSchemaBlob : ValueBlob<DataSchema>
	{
		public DataSchemaBlob ()
		{
		}
	}
}

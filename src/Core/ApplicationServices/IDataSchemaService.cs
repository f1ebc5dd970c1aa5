/*
 * Declares a single parameterless UpgradeCheck for the data schema.
 */
namespace JalvaLix.Core.ApplicationServices
{
	public interface IDataSchemaService 
	{
		void UpgradeCheck ();
	}
}

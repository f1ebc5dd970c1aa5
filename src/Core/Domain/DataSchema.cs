/*
 * Carries one settable integer Version and has a parameterless constructor.
 */
namespace JalvaLix.Core.Domain
{
    public class DataSchema
    {
        public DataSchema()
        {} 
        
        public int Version { get; set; }
    }
}

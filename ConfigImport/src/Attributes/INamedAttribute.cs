/*
 * Contract exposing a read-only string KeyName on implementing types.
 */
namespace ConfigImport.Attributes
{
    public interface INamedAttribute
    {
        string KeyName { get; }
    }
}

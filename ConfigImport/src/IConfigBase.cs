/*
 * Defines three config states with fixed numeric values, plus the interface exposing state and
 * comment.
 */
namespace ConfigImport
{
    public enum ConfigState { Enabled = 0, Disabled = 1, Comment = 2 }
    public interface IConfigBase
    {
        ConfigState State { get; set; }
        string Comment { get; set; }
    }
}

/*
 * Minimal contract for every flag: a readable name.
 */
namespace Obrotro.ContentCollaboration.Libraries.FluentFlags
{
    public interface IFlag
    {
        string Name { get; }
    }
}


/*
 * Creates an ItemEventsClass for an Explorer or Inspector window type.
 */
namespace Mitero.Factory
{
    public interface IItemEventsClassFactory
    {
        ItemEventsClass CreateInstance(OutlookWindowType windowType);
    }
}

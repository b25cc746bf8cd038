using AddinExpress.MSO;

namespace Mitero.Factory
{
    /// <summary>
    /// Creates item event handlers bound to the running add-in module.
    /// </summary>
    public class ItemEventsClassFactory : IItemEventsClassFactory
    {
        public ItemEventsClass CreateInstance(OutlookWindowType windowType)
        {
            return new ItemEventsClass(ADXAddinModule.CurrentInstance as AddinModule, windowType);
        }
    }
}

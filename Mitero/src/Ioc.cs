/*
 * Holds the application-wide service container, messenger and view-model locator as settable
 * statics; ServiceLocator.Current and Messenger.Current only read them back, so they return null
 * until startup assigns them.
 */
namespace Mitero;

public static class Ioc
{
    public static GalaSoft.MvvmLight.Ioc.SimpleIoc ServiceLocator { get; set; } = null!;

    public static GalaSoft.MvvmLight.Messaging.IMessenger Messenger { get; set; } = null!;

    public static ViewModelLocator ViewModelLocator { get; set; } = null!;
}

public static class ServiceLocator
{
    public static GalaSoft.MvvmLight.Ioc.SimpleIoc Current
    {
        get
        { return Ioc.ServiceLocator; }
    }
}

public static class Messenger
{
    public static GalaSoft.MvvmLight.Messaging.IMessenger Current
    {
        get { return Ioc.Messenger; }
    }
}

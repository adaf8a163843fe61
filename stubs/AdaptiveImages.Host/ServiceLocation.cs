/*
 * Stand-in for the CMS service locator: the host sets the service provider, and Injected<T>
 * resolves from it each time Service is read.
 */
namespace EPiServer.ServiceLocation;

public static class ServiceLocator
{
    public static IServiceProvider Current { get; private set; }

    public static void SetServiceProvider(IServiceProvider serviceProvider) => Current = serviceProvider;
}

public readonly struct Injected<T>
{
    public T Service => (T)ServiceLocator.Current.GetService(typeof(T));
}

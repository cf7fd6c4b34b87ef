namespace Turbine.DependencyInjection
{
    using System.Collections.Generic;

    /// <summary>
    /// An ordered list of service registrations. <see cref="Add"/> returns the collection so
    /// registrations can be chained.
    /// </summary>
    public interface IServiceCollection : IList<ServiceDescriptor>
    {
        new IServiceCollection Add(ServiceDescriptor registration);
    }
}

namespace Turbine.DependencyInjection
{
	using System;

	using Turbine.Mgp.SupportTickets;

	/// <summary>
	/// Provides extensions to the <see cref="IServiceCollection"/> interface to add /
	/// enable the <see cref="ISupportTicketService"/> as a singleton service.
	/// </summary>
	public static class SupportTicketServiceCollectionExtensions
	{
		/// <summary>
		/// Adds the <see cref="ISupportTicketService"/> as a singleton service.
		/// </summary>
		/// <param name="serviceCollection">The service collection to add the service to.</param>
		/// <param name="configure">The delegate to configure the service.</param>
		/// <returns>The service collection for chaining.</returns>
		public static IServiceCollection AddMgpSupportTicketService(this IServiceCollection serviceCollection, Action<SupportTicketServiceOptions> configure = null)
		{
			Turbine.Guard.Argument.IsNotNull(serviceCollection, "serviceCollection");
			// Registers the options delegate even when it is null, so a caller may skip
			// configuration and take the defaults of SupportTicketServiceOptions.
			serviceCollection.Configure<SupportTicketServiceOptions>(configure);
			// One shared instance serves every resolve, so the service must not keep per-request
			// state in fields.
			serviceCollection.AddSingleton<ISupportTicketService, SupportTicketService>();
			return serviceCollection;
		}
	}
}

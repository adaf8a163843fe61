/*
 * Wires Frontify into the application. It registers the settings singleton and a typed HttpClient
 * for FrontifyService, then registers one provider instance with ImageProviderFactory so the
 * alternate text generator can resolve it by name.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using AdaptiveImages.Frontify.Api;
using AdaptiveImages.Providers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Polly;
using Polly.Extensions.Http;

namespace AdaptiveImages.Frontify
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddFrontify(this IServiceCollection services, FrontifySettings settings)
        {
            services.AddScoped<FrontifyService>();
            services.AddSingleton(settings);
            // Every request goes to the host's /graphql endpoint with a bearer token and the beta
            // header. Transient errors and 404 responses are retried up to three times after the
            // first try, waiting 2^attempt seconds between tries, that is 2, 4 and 8 seconds.
            services.AddHttpClient<FrontifyService>((serviceProvider, client) =>
            {
                client.BaseAddress = new Uri($"https://{settings.Host}/graphql", UriKind.Absolute);
                client.DefaultRequestHeaders.UserAgent.ParseAdd("AdaptiveImages");
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", settings.Token);
                client.DefaultRequestHeaders.Add("X-Frontify-Beta", "enabled");

            })
            .AddPolicyHandler(
                HttpPolicyExtensions
                    .HandleTransientHttpError()
                    .OrResult(msg => msg.StatusCode == HttpStatusCode.NotFound)
                    .WaitAndRetryAsync(3, attempt => TimeSpan.FromSeconds(Math.Pow(2, attempt))));

            // Runs once per AddFrontify call, so calling it twice registers two instances.
            ImageProviderFactory.Instance.Register(new FrontifyImageProvider());
            return services;
        }
    }
}

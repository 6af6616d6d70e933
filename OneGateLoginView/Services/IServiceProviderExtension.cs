/*
 * Typed wrapper over IServiceProvider.GetService that returns null when the service is missing or
 * is not of type T.
 */
using System;

namespace OneGateLoginView.Services
{
    internal static class IServiceProviderExtension
    {
        public static T? GetService<T>(this IServiceProvider serviceProvider) where T : class
        {
            return serviceProvider.GetService(typeof(T)) as T;
        }
    }
}

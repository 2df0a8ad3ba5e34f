/*
 * Switches on the ApiIdentity filter and records which ISystemService type it resolves per
 * request; it only sets static state and does not add that type to the container.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Branebex.Common.ServiceToken.ApiIdentity
{
    public static class ApiIdentityHelper
    {
        internal static bool IsStarted { get; set; } = false;
        internal static Type SystemServiceType { get; set; }
        public static IServiceCollection AddApiIdentity<TSystemService>(this IServiceCollection service) where TSystemService : class, ISystemService
        {
            IsStarted = true;
            SystemServiceType = typeof(TSystemService);
            return service;
        }
    }
}

// Stand-in for Unity Gaming Services: Unity.Services.Core (UnityServices) and Unity.Services.Authentication
// (AuthenticationService). Nothing leaves this process: sign-in is anonymous and local.
using System;
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public enum ServicesInitializationState { Uninitialized, Initializing, Initialized }

    public static class UnityServices
    {
        public static ServicesInitializationState State { get; private set; }

        public static Task InitializeAsync()
        {
            State = ServicesInitializationState.Initialized;
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Authentication
{
    using Unity.Services.Core;

    public class AuthenticationService
    {
        public static AuthenticationService Instance { get; } = new AuthenticationService();

        public bool IsSignedIn { get; private set; }
        public string PlayerId { get; private set; }

        /// <summary>An anonymous player of this process only; no account, no token.</summary>
        public Task SignInAnonymouslyAsync()
        {
            if (UnityServices.State != ServicesInitializationState.Initialized)
                throw new InvalidOperationException("Unity Services are not initialized.");
            PlayerId ??= Guid.NewGuid().ToString("N");
            IsSignedIn = true;
            return Task.CompletedTask;
        }
    }
}

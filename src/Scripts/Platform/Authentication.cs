/*
 * Signs the player in anonymously through Unity Services, initializing them first if needed, and
 * stores the resulting player ID.
 */
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Core;
using UnityEngine;

public static class Authentication
{
    public static string PlayerId { get; private set; }

    public static async Task Login()
    {
        if (UnityServices.State == ServicesInitializationState.Uninitialized)
        {
            await UnityServices.InitializeAsync();
        }

        if (!AuthenticationService.Instance.IsSignedIn)
        {
            await AuthenticationService.Instance.SignInAnonymouslyAsync();
            // If a session was already signed in, this call leaves PlayerId unchanged.
            PlayerId = AuthenticationService.Instance.PlayerId;
        }
    }
}

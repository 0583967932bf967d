/*
 * Wraps a native iOS call that returns the App Store receipt location, and tracks sign-in to the
 * social platform. SignIn clears the pending flag and starts authentication. Its callback marks
 * sign-in complete, raises SignedInEvent and, on success, refreshes achievements. Setting
 * SignInDialogAllowed to true replays a sign-in that was held back as pending. SignOut signs out
 * of Google Play Games and raises the event with false.
 */
using System;
using MiniJSON;
using UnityEngine;

public partial class Global : MonoBehaviour
{
    #region StoreKit API Interop

    // Interface to native implementation
    [System.Runtime.InteropServices.DllImport("__Internal", EntryPoint = "IOS_Store_getReceiptURL")]
    private static extern bool IOS_Store_getReceiptURL(System.IntPtr buffer, uint maxBufferLength);

    public static string GetAppStoreReceiptPath()
    {
        // Connect to native implementation
        string receiptPath = null;
        // A fixed 256-byte unmanaged buffer is handed to native code together with its length, and
        // it is freed below on both outcomes.
        System.IntPtr receiptUrlBuffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
        if (IOS_Store_getReceiptURL(receiptUrlBuffer, (uint)256))
        {
            // The buffer is read only when the native call reports success; otherwise the method
            // returns null.
            receiptPath = System.Runtime.InteropServices.Marshal.PtrToStringAuto(receiptUrlBuffer);
        }
        System.Runtime.InteropServices.Marshal.FreeHGlobal(receiptUrlBuffer);
        return receiptPath;
    }
    #endregion
    #region Social API

    public static bool UserSignInComplete { get; private set; }
    public static bool SignInPending { get; private set; }

    // Is the player authenticating and authenticated?
    public static bool UserSignedIn
    {
        get { return UnityEngine.Social.localUser.authenticated; }
    }

    private static bool _signInDialogAllowed = false;
    public static bool SignInDialogAllowed
    {
        get { return _signInDialogAllowed; }
        set
        {
            _signInDialogAllowed = value;
            if (!value)
                return;

            // SignInPending is set at startup when silent sign-in failed while dialogs were not
            // allowed. Allowing dialogs now retries once, and SignIn clears the flag.
            if (SignInPending)
                SignIn();
        }
    }

    // Invokes when user log in and log out
    public static event Action<bool> SignedInEvent;

    // Method invoked when platform-specific sign in or sign out is complete
    static void OnUserAuthenticated(bool signedIn)
    {
        UserSignInComplete = true;

        if (SignedInEvent != null)
            SignedInEvent(signedIn);

        // Achievements are refreshed only after a successful sign-in, and only after observers
        // have been told.
        if (signedIn) Achievements.Refresh();
    }

    // Signs in the user
    public static void SignIn()
    {
        // Both flags are cleared before Authenticate, so a pending retry is not repeated and
        // UserSignInComplete reads false until OnUserAuthenticated runs.
        SignInPending = false;
        UserSignInComplete = false;

        UnityEngine.Social.localUser.Authenticate(OnUserAuthenticated);
    }

    // Sign out from network
    public static void SignOut()
    {
        // Unlike SignIn, this leaves UserSignInComplete untouched and never goes through
        // OnUserAuthenticated, so achievements are not refreshed.
        SignInPending = false;

        GooglePlayGames.PlayGamesPlatform.Instance.SignOut();

        if (SignedInEvent != null)
            SignedInEvent(false);

    }

    #endregion
}

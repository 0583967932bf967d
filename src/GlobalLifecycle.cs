/*
 * Creates the single persistent Global object and, when it wakes, sets up Play Games silent
 * sign-in, the IAB layer and a license check bound to the store's licensing service. It also lets
 * a callback run inside a coroutine once a semaphore is released, by polling the handle each
 * frame. Analytics are flushed on pause and on quit.
 */
using UnityEngine;
using System;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using System.Collections;
using System.Collections.Generic;

public partial class Global : MonoBehaviour
{
    private const bool UnityAdsTestMode = false;

    public static Global instance;

    public static System.Threading.Semaphore CreateWaiter(Action callback)
    {
        // Initial count 0 and maximum 1: the coroutine waits for one Release, and a second Release
        // before that one is consumed throws SemaphoreFullException.
        var waiter = new System.Threading.Semaphore(0, 1);
        instance.StartCoroutine(WaitOnHandle(waiter, callback));
        return waiter;
    }

    public static void ReleaseWaiter(System.Threading.Semaphore sem)
    {
        sem.Release();
    }

    static IEnumerator WaitOnHandle(System.Threading.WaitHandle handle, Action callback)
    {
        // WaitOne(0) never blocks. It is retried once per frame, and a successful wait consumes
        // the release.
        while (!handle.WaitOne(0))
            yield return null;

        callback();
    }

    public static void Create()
    {
        // Awake sets instance, so calling Create again after the first object has woken does
        // nothing.
        if (instance != null)
            return;

        var go = new GameObject("Global");
        go.AddComponent<Global>();
    }

    private void Awake()
    {
        gameObject.AddComponent<AdMediation>();
            // instance is what CreateWaiter and EnableAppReceiptRefresh rely on, so both need
            // Awake to have run first.
            instance = this;
        DontDestroyOnLoad(transform.gameObject);

        // Register GPG as the SocialPlatform singleton
        var builder = new PlayGamesClientConfiguration.Builder();

        // Push the new configuration
        PlayGamesPlatform.InitializeInstance(builder.Build());
        PlayGamesPlatform.Activate();

        // Authenticate will prompt user to sign in
        PlayGamesPlatform.Instance.Authenticate((bool signedIn) =>
        {
            // A failed silent attempt falls back to the interactive prompt only if dialogs are
            // allowed. Otherwise it reports signed-out and marks sign-in pending, so allowing
            // dialogs later retries.
            if (signedIn)
            {
                OnUserAuthenticated(true);
            }
            else if (SignInDialogAllowed)
            {
                UnityEngine.Social.localUser.Authenticate(OnUserAuthenticated);
            }
            else
            {
                OnUserAuthenticated(false);
                SignInPending = true;
            }
        }, true); // Silent sign in by passing true as second parameter

        IAB.Init();

        // Licence check: the listener's answer lets the licensing service go.
        var activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
        // The onConnected handler receives the service binder and starts the check; the listener's
        // event unbinds the connection once the result arrives.
        var license = new android.content.ServiceConnection();
        license.onConnected += (binder) =>
        {
            var listener = new LicenseResultListener();
            listener.onVerifyLicense += () => license.Unbind(activity);
            // The nonce is a random int widened to long; Unity's integer Range excludes its upper
            // bound, int.MaxValue. The package name comes from the current activity.
            new LicensingService(binder).checkLicense(UnityEngine.Random.Range(int.MinValue, int.MaxValue), activity.Call<string>("getPackageName"), listener);
        };
        license.Bind(activity, LicensingService.DESCRIPTOR, LicensingService.PACKAGE);

        // Set to true at startup without loading a receipt.
        validAppReceiptFound = true;
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Flushes only when the app goes into pause, not when it resumes.
        if (pauseStatus)
        {
            Analytics.Flush ();
        }
    }

    void OnApplicationQuit()
    {
        Analytics.Flush ();
    }

}

/*
 * Local Binder that receives the licensing service's reply. onTransact answers interface queries
 * with the listener descriptor and unpacks verifyLicense calls into a response code, signed data
 * and a signature. verifyLicense logs them, runs AppKey.Verify when all parts are present, and
 * raises onVerifyLicense, which the startup code uses to unbind the service.
 */
using System;
using UnityEngine;
using android.os;

/// <summary> Interface Binder API </summary>
public class LicenseResultListener : Binder
{
    private const string DESCRIPTOR = "com.android.vending.licensing.ILicenseResultListener";
    public event Action onVerifyLicense;

    private int hashCode()
    {
        return this.GetHashCode ();
    }

    /* Generated from ILicenseResultListener.java */
    protected override bool onTransact (int code, Parcel data, Parcel reply, int flags)
    {
        switch (code)
        {
            case IBinder.INTERFACE_TRANSACTION:
                reply.writeString (DESCRIPTOR);
                return true;

            case TRANSACTION_verifyLicense:
                // enforceInterface checks the interface token against DESCRIPTOR first; the fields
                // are then read in the order the service wrote them.
                data.enforceInterface (DESCRIPTOR);
                var responseCode = data.readInt ();
                var signedData = data.readString ();
                var signature = data.readString ();
                this.verifyLicense (responseCode, signedData, signature);
                return true;
        }
        // Any other transaction code goes to the base Binder handling.
        return base.onTransact (code, data, reply, flags);
    }

    /* Generated from ILicenseResultListener.java */
    private const int TRANSACTION_verifyLicense = 1;

    /* Generated from ILicenseResultListener.java */
    internal void verifyLicense (int responseCode, string signedData, string signature)
    {
        Debug.Log ("### verifyLicense\nresponseCode:" + responseCode + "\nsignedData: " + signedData + "\nsignature: " + signature);
        // With no subscriber nothing is checked and no event is raised.
        if (onVerifyLicense == null)
            return ;
        
        // A negative response code or missing data skips the signature check but still raises the
        // event, so the connection is released either way.
        if (responseCode < 0 || string.IsNullOrEmpty(signedData) || string.IsNullOrEmpty(signature)) {
            onVerifyLicense();
            return;
        }
        
        var result = AppKey.Verify(signedData, signature);
        Debug.Log ("### verifyLicense result: " + result);
        
        if (onVerifyLicense != null)
            onVerifyLicense();
    }

}

/*
 * Client proxy for the store's licensing service over an IBinder. checkLicense packs the interface
 * token, nonce, package name and listener binder into a Parcel and sends it as a one-way
 * transaction, so the answer comes back later through the listener.
 */
using android.os;
using UnityEngine;

public class LicensingService
{
    public const string DESCRIPTOR = "com.android.vending.licensing.ILicensingService";

    public const string PACKAGE = "com.android.vending";

    private const int TRANSACTION_checkLicense = 1;

    private IBinder mRemote;

    /** Constructs a new LicensingService. */
    public LicensingService (IBinder remote)
    {
        this.mRemote = remote;
    }

    /* Generated from ILicensingService.java */
    public void checkLicense(long nonce, string packageName, LicenseResultListener listener)
    {
        var _data = Parcel.obtain();

        try {
            _data.writeInterfaceToken (DESCRIPTOR);
            _data.writeLong (nonce);
            _data.writeString (packageName);
            _data.writeStrongBinder (listener);
            // FLAG_ONEWAY does not wait for a reply, so no reply parcel is passed; the data parcel
            // is recycled in finally even if transact throws.
            mRemote.transact (TRANSACTION_checkLicense, _data, null, IBinder.FLAG_ONEWAY);
        }
        finally
        {
            _data.recycle ();
        }
    }
}

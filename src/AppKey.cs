/*
 * Checks an RSA signature over a UTF-8 string against the key held in the two static byte arrays
 * below; the license listener calls it with the data it receives from the licensing service.
 */
using System;
using System.Security.Cryptography;
using System.Text;

internal static class AppKey {
    // Placeholder: the app's licensing public key modulus goes here.
    static byte[] n = new byte[257];
    static byte[] e = new byte[]{1, 0, 1};

    public static bool Verify (string signedData, string signature)
    {
        if (signedData == null || signedData.Length == 0 || signature == null || signature.Length == 0) {
            return false;
        }

        // XORs every modulus byte together; Verify succeeds only if this value equals modulus byte
        // 253 and the RSA check also passes.
        byte _checkSum = 0;
        foreach (byte b in n) {
            _checkSum ^= b;
        }

        var param = new RSAParameters();
        param.Modulus = n;
        param.Exponent = e;
        byte[] binary = Encoding.UTF8.GetBytes(signedData);
        // Signature text that is not valid Base64 throws FormatException here; empty input is
        // already rejected above.
        byte[] signature2 = Convert.FromBase64String(signature);
        RSACryptoServiceProvider provider = new RSACryptoServiceProvider();
        provider.ImportParameters(param);

        SHA1Managed sha = new SHA1Managed();
        
        // VerifyData hashes binary with the given SHA-1 object and checks the decoded signature
        // against that hash using the imported public key.
        return provider.VerifyData(binary, sha, signature2) && (_checkSum == n[253]);
    }
}

/*
 * Verifies an RSA-SHA1 signature over a UTF-8 string with the embedded public key; true needs a
 * passing signature and a modulus XOR checksum equal to xorSumComp.
 */
using System;
using System.Text;
using System.Security.Cryptography;

internal static class AppKey {
    // RSA public key modulus goes here
    private static byte[] n = new byte[] { 0 };
    private static byte[] e = new byte[] { 1, 0, 1 };
    private const byte xorSumComp = 39;


    public static bool Verify(string signedData, string signature) {

        if (signedData == null || signedData.Length == 0 || signature == null || signature.Length == 0)
            return false;

        
        byte chkSum = 0;
        foreach (byte b in n) {
            chkSum ^= b;
        }
        
        var rsaParameters = new RSAParameters {
            Modulus = n,
            Exponent = e
        };

        var data = Encoding.UTF8.GetBytes(signedData);
        // Malformed base64 throws FormatException here instead of returning false.
        var sig = Convert.FromBase64String(signature);

        var csp = new RSACryptoServiceProvider();
        csp.ImportParameters(rsaParameters);

        var hasher = new SHA1Managed();
        bool isValid = csp.VerifyData(data, hasher, sig);

        // Applied after verification, so a wrong checksum fails even a valid signature.
        isValid &= (chkSum == xorSumComp);

        return isValid;
    }
}

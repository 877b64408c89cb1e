/*
 * Encrypts and decrypts strings with DES, deriving both the 8-byte key and the IV from one secret
 * string. Crypt returns Base64 text that Decrypt turns back into the original when given the same
 * secret.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class KeyChainCrypto {

	/// <summary>
	/// The key takes the secret's UTF-8 bytes forward and the IV takes them backward, padding with
	/// the last or first byte. For example, "abc" gives key a,b,c,c,c,c,c,c and IV c,b,a,a,a,a,a,a.
	/// Only eight bytes count, and the secret must encode to at least one byte.
	/// </summary>
	private static void GetKeys ( string secret , out byte[] key , out byte[] iv ) {

		byte[] bytes = Encoding.UTF8.GetBytes(secret);
		
		key = new byte[8];
		iv = new byte[8];

		for( int i = 0 ; i < key.Length ; i++ ) {
			if ( bytes.Length <= i ) {
				key[i] = bytes[bytes.Length-1];
			} else {
				key[i] = bytes[i];
			}
		}

		for( int i = 0 ; i < iv.Length ; i++ ) {
			
			if ( (bytes.Length-1 - i) < 0 ) {
				iv[i] = bytes[0];
			} else {
				iv[i] = bytes[bytes.Length-1 - i];
			}
		}
	}

    public static string Crypt(string text , string secret)
    {
		byte[] key;
		byte[] iv;

		GetKeys (secret , out key , out iv );

        SymmetricAlgorithm algorithm = DES.Create();
        ICryptoTransform transform = algorithm.CreateEncryptor( key , iv );
        // Text is encoded as UTF-16 here and in Decrypt, so both sides must match.
        byte[] inputbuffer = Encoding.Unicode.GetBytes(text);
        byte[] outputBuffer = transform.TransformFinalBlock(inputbuffer, 0, inputbuffer.Length);
        return Convert.ToBase64String(outputBuffer);
    }
 
    public static string Decrypt(string text , string secret)
    {
		byte[] key;
		byte[] iv;
		
		GetKeys (secret , out key , out iv );
		
        SymmetricAlgorithm algorithm = DES.Create();
        ICryptoTransform transform = algorithm.CreateDecryptor( key , iv );
        byte[] inputbuffer = Convert.FromBase64String(text);
        byte[]  outputBuffer = transform.TransformFinalBlock(inputbuffer, 0, inputbuffer.Length);
        return Encoding.Unicode.GetString(outputBuffer);
    }
}

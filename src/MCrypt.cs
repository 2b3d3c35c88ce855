/*
 * Encrypts and decrypts strings with Rijndael in CBC mode, using PKCS7 padding, a 256-bit key and
 * a 256-bit block. Plain text is taken as UTF-8 and cipher text is passed as Base64. The same key
 * and IV strings must be used on both sides. Each call builds its own cipher object, so the class
 * keeps no state between calls.
 */
using System.Security.Cryptography;
using System.IO;
using System;
 
public class MCrypt
{
    /// <summary>
    /// This constructor is for AES encyrption
    /// </summary>
    public MCrypt()
    {
    }
 
    /// <summary>
    /// Encryption using AES256.
    /// </summary>
    public string EncryptAES256(string prm_key, string prm_iv, string prm_text_to_encrypt)
    {
        RijndaelManaged objrij = new RijndaelManaged();
        objrij.Padding = PaddingMode.PKCS7;
        objrij.Mode = CipherMode.CBC;
        objrij.KeySize = 256;
        objrij.BlockSize = 256;
        
        byte[] passBytes;
        // Key and IV are the UTF-8 bytes of the strings, so with a 256-bit key and block each must
        // encode to exactly 32 bytes, for example 32 ASCII characters.
        byte[] EncryptionkeyBytes = System.Text.Encoding.UTF8.GetBytes(prm_key);
        byte[] IVKeyBytes = System.Text.Encoding.UTF8.GetBytes(prm_iv);
        
        ICryptoTransform objtransform = objrij.CreateEncryptor(EncryptionkeyBytes,IVKeyBytes);
        MemoryStream objmemorystream = new MemoryStream();
        CryptoStream objcryptostream = new CryptoStream(objmemorystream, objtransform, CryptoStreamMode.Write);
        passBytes = System.Text.Encoding.UTF8.GetBytes(prm_text_to_encrypt);
        
        objcryptostream.Write(passBytes, 0, passBytes.Length);
        // FlushFinalBlock writes the padded last block, so the output is a multiple of 32 bytes.
        // For example, 10 bytes of text give 32 bytes (44 Base64 characters), and 32 bytes of text
        // give 64.
        objcryptostream.FlushFinalBlock();
        passBytes = objmemorystream.ToArray();        
        
        return Convert.ToBase64String(passBytes);
    }
 
    /// <summary>
    /// Decryption when using AES256.
    /// </summary>
    public string DecryptAES256(string prm_key, string prm_iv, string prm_text_to_decrypt)
    {        
        RijndaelManaged objrij = new RijndaelManaged();        
        objrij.Padding = PaddingMode.PKCS7;
        objrij.Mode = CipherMode.CBC;
        objrij.KeySize = 256;
        objrij.BlockSize = 256;                
 
        byte[] EncryptionkeyBytes = System.Text.Encoding.UTF8.GetBytes(prm_key);
        byte[] IVKeyBytes = System.Text.Encoding.UTF8.GetBytes(prm_iv);
 
        ICryptoTransform objtransform = objrij.CreateDecryptor(EncryptionkeyBytes,IVKeyBytes);
        byte[] encryptedBytes = Convert.FromBase64String(prm_text_to_decrypt);
        // Plain text is never longer than the cipher text, so a buffer of that length holds it.
        // Only the count that Read returns is turned back into text.
        byte[] decrypedBytes = new byte[encryptedBytes.Length];
                
        MemoryStream srcStream = new MemoryStream(encryptedBytes);
        CryptoStream objcryptostream = new CryptoStream(srcStream, objtransform, CryptoStreamMode.Read);
        int decrypedLength = objcryptostream.Read(decrypedBytes, 0, decrypedBytes.Length);        
        
        return System.Text.Encoding.UTF8.GetString(decrypedBytes, 0, decrypedLength);        
    }
}

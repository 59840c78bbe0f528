using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;

/// <summary>
/// Hybrid encryption: a random 256-bit Rijndael key encrypts the data and the RSA public key
/// encrypts that key. Layout: 4-byte key length, 4-byte IV length, RSA-encrypted key, IV,
/// ciphertext.
/// </summary>
public class Crypto {

	public static byte[] Encrypt( string dataToEncrypt, string publicKeyXml ) {
		byte[] encryptedData = null;
	
		// instantiating a RSA Service Provider, with new key
		RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider (); ;

		// loading the public key to the provider
		rsaProvider.FromXmlString (publicKeyXml);

		// instantiating RijndaelManaged class, for the AES
		RijndaelManaged rijndaelManaged = new RijndaelManaged ();
		rijndaelManaged.KeySize = 256;
		// A 256-bit block is Rijndael with a larger block than AES, so the IV and each block are
		// 32 bytes. Every decryptor must set the same block size.
		rijndaelManaged.BlockSize = 256;
		rijndaelManaged.Mode = CipherMode.CBC;

		// generating the symmetric key. this is immediately used to encrypt
		// data in the encryption stream, and later encrypted by the Public key for asymmetric encryption
		ICryptoTransform transform = rijndaelManaged.CreateEncryptor ();

		// encrypting the symmetric key, using the Public key
		byte[] keyEncrypted = rsaProvider.Encrypt (rijndaelManaged.Key, false);

		// we're writing encrypted symmetric key's length and IV length to the stream
		byte[] LenK = new byte[4];
		byte[] LenIV = new byte[4];

		// Lengths are written by BitConverter in machine byte order. For example, a 2048-bit RSA
		// key gives 256 key bytes plus a 32-byte IV, so the ciphertext starts at 8 + 256 + 32 =
		// 296.
		int lKey = keyEncrypted.Length;
		LenK = BitConverter.GetBytes (lKey);
		int lIV = rijndaelManaged.IV.Length;
		LenIV = BitConverter.GetBytes (lIV);

		using (MemoryStream memoryStream = new MemoryStream ())
		{
			// writing length, and symmetric key and IV to the stream, both of them are already encrypted
			memoryStream.Write (LenK, 0, 4);
			memoryStream.Write (LenIV, 0, 4);
			memoryStream.Write (keyEncrypted, 0, lKey);
			// The IV is stored unencrypted because decryption needs it.
			memoryStream.Write (rijndaelManaged.IV, 0, lIV);

			using (CryptoStream cryptoStream = new CryptoStream (memoryStream, transform, CryptoStreamMode.Write))
			{
				int numBytesRead = 0;
				int numBytesWritten = 0; // To keep a running total
				int BLOCK_SIZE_BYTES = (rijndaelManaged.BlockSize / 8);
				byte[] data = new byte[BLOCK_SIZE_BYTES];
				int bytesRead = 0;

				using (MemoryStream memoryStreamData = new MemoryStream(Encoding.UTF8.GetBytes(dataToEncrypt)))
				{
					// Copies until Read returns 0; the last, zero-length write adds nothing.
					do
					{
						numBytesRead = memoryStreamData.Read(data, 0, BLOCK_SIZE_BYTES);
						numBytesWritten += numBytesRead;
						cryptoStream.Write(data, 0, numBytesRead);
						bytesRead += BLOCK_SIZE_BYTES;
					}
					while (numBytesRead > 0);
					memoryStreamData.Close ();
				}
				// The final block adds padding, so the output is a multiple of 32 bytes. An empty
				// string still yields one 32-byte block.
				cryptoStream.FlushFinalBlock();
				cryptoStream.Close();
			}
			encryptedData = memoryStream.ToArray ();
			memoryStream.Close ();
		}
		return encryptedData;
	}
	
	public static string Decrypt( byte[] dataToDecrypt, string privateKeyXml) {
		// Null input returns null; other malformed input throws from the RSA or CryptoStream
		// calls.
		if (dataToDecrypt == null) 	return null;
		string decryptedData = null;

		// instantiating a RSA Service Provider, with the existing private key
		RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider ();
		rsaProvider.FromXmlString (privateKeyXml);

		// instantiating RijndaelManaged class, for the AES
		RijndaelManaged rijndaelManaged = new RijndaelManaged ();
		rijndaelManaged.KeySize = 256;
		rijndaelManaged.BlockSize = 256;
		rijndaelManaged.Mode = CipherMode.CBC;

		byte[] LenK = new byte[4];
		byte[] LenIV = new byte[4];

		using (MemoryStream memoryStreamData = new MemoryStream (dataToDecrypt))
		{
			// reading the data from the stream
			memoryStreamData.Seek (0, SeekOrigin.Begin);
			memoryStreamData.Seek (0, SeekOrigin.Begin);
			memoryStreamData.Read (LenK, 0, 3);
			memoryStreamData.Seek (4, SeekOrigin.Begin);
			memoryStreamData.Read (LenIV, 0, 3);
				
			// getting the encrypted symmetric key's length and IV length, from the stream
			int lenK = BitConverter.ToInt32 (LenK, 0);
			int lenIV = BitConverter.ToInt32 (LenIV, 0);

			// runtime calculation of the beginning position of the encrypted data
			int encryptedDataStart = lenK + lenIV + 8;

			// the  encrypted symmetric key and IV
			byte[] keyEncrypted = new byte[lenK];
			byte[] IV = new byte[lenIV];

			// getting the symmetric key and IV, from the stream (not generating by the RijndaelManaged provider)
			memoryStreamData.Seek (8, SeekOrigin.Begin);
			memoryStreamData.Read (keyEncrypted, 0, lenK);
				
			memoryStreamData.Seek (8 + lenK, SeekOrigin.Begin);
			memoryStreamData.Read (IV, 0, lenIV);

			// decrypting the encrypted symmetric key, by the Private key
			byte[] keyDecrypted = rsaProvider.Decrypt (keyEncrypted, false);
				
			// decrypting data, by the RijndaelManaged, given the decrypted symmetric key and IV
			ICryptoTransform transform = rijndaelManaged.CreateDecryptor (keyDecrypted, IV);

			using (MemoryStream memoryStreamDataDecrypted = new MemoryStream())
			{
				int numBytes = 0; // How many bytes did we read last time
				int totalNumBytes = 0; // Total (cumulative) number of bytes read

				int BLOCK_SIZE_BYTES = (rijndaelManaged.BlockSize / 8);
				byte[] stringBlock = new byte[BLOCK_SIZE_BYTES];

				// seeking the encrypted data beginning
				memoryStreamData.Seek (encryptedDataStart, SeekOrigin.Begin); 

				using (CryptoStream cryptoStreamDecrypted = new CryptoStream(memoryStreamDataDecrypted, transform, CryptoStreamMode.Write))
				{
					do
					{
						// reading the encrypted data, and then decrypting it, by the CryptoStream
						numBytes = memoryStreamData.Read(stringBlock, 0, BLOCK_SIZE_BYTES);
						totalNumBytes += numBytes;
						cryptoStreamDecrypted.Write(stringBlock, 0, numBytes);
					}
					while (numBytes > 0);
					// Removes the padding. A wrong key or altered data usually throws
					// CryptographicException here.
					cryptoStreamDecrypted.FlushFinalBlock();
					cryptoStreamDecrypted.Close ();
				}
				
				decryptedData = Encoding.UTF8.GetString(memoryStreamDataDecrypted.ToArray ());
				memoryStreamDataDecrypted.Close();
			}
			memoryStreamData.Close ();
		}
		return decryptedData;
	}
	
	/// <summary>
	/// Writes the same layout as Encrypt. FileMode.Create overwrites outFile.
	/// </summary>
	public static void EncryptFile( string srcFile, string outFile, string publicKeyXml )
	{
		// using the same code as in the Encrypt(string, string), but for the stream objects
		RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider ();

		rsaProvider.FromXmlString (publicKeyXml);


		RijndaelManaged rijndaelManaged = new RijndaelManaged ();
		rijndaelManaged.KeySize = 256;
		rijndaelManaged.BlockSize = 256;
		rijndaelManaged.Mode = CipherMode.CBC;
		ICryptoTransform transform = rijndaelManaged.CreateEncryptor ();
		byte[] keyEncrypted = rsaProvider.Encrypt (rijndaelManaged.Key, false);

		byte[] LenK = new byte[4];
		byte[] LenIV = new byte[4];

		int lKey = keyEncrypted.Length;
		LenK = BitConverter.GetBytes (lKey);
		int lIV = rijndaelManaged.IV.Length;
		LenIV = BitConverter.GetBytes (lIV);
		
		using (FileStream fileStreamOutput = new FileStream(outFile, FileMode.Create))
		{
			fileStreamOutput.Write (LenK, 0, 4);
			fileStreamOutput.Write (LenIV, 0, 4);
			fileStreamOutput.Write (keyEncrypted, 0, lKey);
			fileStreamOutput.Write (rijndaelManaged.IV, 0, lIV);

			using (CryptoStream cryptoStream = new CryptoStream (fileStreamOutput, transform, CryptoStreamMode.Write))
			{
				int numBytesRead = 0;
				int numBytesWritten = 0; // To keep a running total
				int BLOCK_SIZE_BYTES = (rijndaelManaged.BlockSize / 8);
				byte[] data = new byte[BLOCK_SIZE_BYTES];
				int bytesRead = 0;

				using(FileStream fileStreamInput = new FileStream(srcFile, FileMode.Open))
				{
					do
					{
						numBytesRead = fileStreamInput.Read(data, 0, BLOCK_SIZE_BYTES);
						numBytesWritten += numBytesRead;
						cryptoStream.Write(data, 0, numBytesRead);
						bytesRead += BLOCK_SIZE_BYTES;
					}
					while (numBytesRead > 0);
					fileStreamInput.Close ();
				}

				cryptoStream.FlushFinalBlock();
				cryptoStream.Close();
			}
			fileStreamOutput.Close ();
		}
	}

	/// <summary>
	/// Reads a file in the EncryptFile layout and overwrites outFile with the plain bytes.
	/// </summary>
	public static void DecryptFile( string srcFile, string outFile, string privateKeyXml ) {
		// using the same code as in the Decrypt(byte[], string), but for the stream objects
		RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider ();
		rsaProvider.FromXmlString (privateKeyXml);

		RijndaelManaged rijndaelManaged = new RijndaelManaged ();
		rijndaelManaged.KeySize = 256;
		rijndaelManaged.BlockSize = 256;
		rijndaelManaged.Mode = CipherMode.CBC;

		byte[] LenK = new byte[4];
		byte[] LenIV = new byte[4];

		using (FileStream fileStreamInput = new FileStream (srcFile, FileMode.Open)) {
			fileStreamInput.Seek (0, SeekOrigin.Begin);
			fileStreamInput.Seek (0, SeekOrigin.Begin);
			fileStreamInput.Read (LenK, 0, 3);
			fileStreamInput.Seek (4, SeekOrigin.Begin);
			fileStreamInput.Read (LenIV, 0, 3);


			int lenK = BitConverter.ToInt32 (LenK, 0);
			int lenIV = BitConverter.ToInt32 (LenIV, 0);
				
			int encryptedDataStart = lenK + lenIV + 8;

			byte[] keyEncrypted = new byte[lenK];
			byte[] IV = new byte[lenIV];

			fileStreamInput.Seek (8, SeekOrigin.Begin);
			fileStreamInput.Read (keyEncrypted, 0, lenK);
				
			fileStreamInput.Seek (8 + lenK, SeekOrigin.Begin);
			fileStreamInput.Read (IV, 0, lenIV);
				
			byte[] keyDecrypted = rsaProvider.Decrypt (keyEncrypted, false);
				
			ICryptoTransform transform = rijndaelManaged.CreateDecryptor (keyDecrypted, IV);
				
			using (FileStream fileStreamOutput = new FileStream (outFile, FileMode.Create))
			{
				int numBytes = 0;
				int totalNumBytes = 0;

				int BLOCK_SIZE_BYTES = (rijndaelManaged.BlockSize / 8);
				byte[] stringBlock = new byte[BLOCK_SIZE_BYTES];

				fileStreamInput.Seek (encryptedDataStart, SeekOrigin.Begin); 

				using (CryptoStream cryptoStreamDecrypted = new CryptoStream(fileStreamOutput, transform, CryptoStreamMode.Write))
				{
					do
					{
						numBytes = fileStreamInput.Read(stringBlock, 0, BLOCK_SIZE_BYTES);
						totalNumBytes += numBytes;
						cryptoStreamDecrypted.Write(stringBlock, 0, numBytes);
					}
				    while (numBytes > 0);
					cryptoStreamDecrypted.FlushFinalBlock();
					cryptoStreamDecrypted.Close ();
				}
				fileStreamOutput.Close ();
			}
			fileStreamInput.Close ();
		}
	}
	
	public static string DecryptFile( string srcFile, string privateKeyXml) {
		// using the same code as in the Decrypt(byte[], string), but for the stream objects
		string decryptedData = null;

		RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider ();
		rsaProvider.FromXmlString (privateKeyXml);

		RijndaelManaged rijndaelManaged = new RijndaelManaged ();
		rijndaelManaged.KeySize = 256;
		rijndaelManaged.BlockSize = 256;
		rijndaelManaged.Mode = CipherMode.CBC;

		byte[] LenK = new byte[4];
		byte[] LenIV = new byte[4];

		// Opens read-only with shared read access so that other readers of the file are not
		// blocked.
		using (FileStream fileStreamInput = new FileStream (srcFile, FileMode.Open, FileAccess.Read, FileShare.Read))
		{
			fileStreamInput.Seek (0, SeekOrigin.Begin);
			fileStreamInput.Seek (0, SeekOrigin.Begin);
			fileStreamInput.Read (LenK, 0, 3);
			fileStreamInput.Seek (4, SeekOrigin.Begin);
			fileStreamInput.Read (LenIV, 0, 3);

			int lenK = BitConverter.ToInt32 (LenK, 0);
			int lenIV = BitConverter.ToInt32 (LenIV, 0);
				
			int encryptedDataStart = lenK + lenIV + 8;

			byte[] keyEncrypted = new byte[lenK];
			byte[] IV = new byte[lenIV];
				
			fileStreamInput.Seek (8, SeekOrigin.Begin);
			fileStreamInput.Read (keyEncrypted, 0, lenK);
				
			fileStreamInput.Seek (8 + lenK, SeekOrigin.Begin);
			fileStreamInput.Read (IV, 0, lenIV);

			byte[] keyDecrypted = rsaProvider.Decrypt (keyEncrypted, false);

			ICryptoTransform transform = rijndaelManaged.CreateDecryptor (keyDecrypted, IV);

			using (MemoryStream memoryStreamDecrypted = new MemoryStream())
			{
				int numBytes = 0;
				int totalNumBytes = 0;

				int BLOCK_SIZE_BYTES = (rijndaelManaged.BlockSize / 8);
				byte[] stringBlock = new byte[BLOCK_SIZE_BYTES];

				fileStreamInput.Seek (encryptedDataStart, SeekOrigin.Begin); 

				using (CryptoStream cryptoStreamDecrypted = new CryptoStream(memoryStreamDecrypted, transform, CryptoStreamMode.Write))
				{
					do
					{
						numBytes = fileStreamInput.Read(stringBlock, 0, BLOCK_SIZE_BYTES);
						totalNumBytes += numBytes;
						cryptoStreamDecrypted.Write(stringBlock, 0, numBytes);
					}
					while (numBytes > 0);
					cryptoStreamDecrypted.FlushFinalBlock();
					cryptoStreamDecrypted.Close ();
				}

				// Decodes as UTF-8, matching the encoding used by Encrypt.
				decryptedData = Encoding.UTF8.GetString(memoryStreamDecrypted.ToArray ());
				memoryStreamDecrypted.Close ();
			}
			fileStreamInput.Close ();
		}

		return decryptedData;
	}

}

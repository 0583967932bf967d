/*
 * Saves and loads data through caller-supplied stream handlers, optionally AES-encrypted with a
 * 16-byte IV stored unencrypted at the start of each file. Saving writes a temp file, then moves
 * it to the main path or replaces the main file, keeping the previous copy at the backup path.
 * Loading tries the main file, then the temp file, then the backup, stopping at the first handler
 * that reports success.
 */
using System.IO;
using System;
using System.Security.Cryptography;
using UnityEngine;

public static class Persist {
	
	// placeholder: supply the real 32-byte key mask
	static byte[] keyMask = new byte[32];
	
	// placeholder: supply the real 32-byte masked key
	static byte[] maskedKey = new byte[32];
	
	/// <summary>
	/// Recovers the 32-byte key by XORing each masked byte with the mask byte at the same index;
	/// save and load both call this, so the two arrays must match between them.
	/// </summary>
	internal static byte[] GetCryptoKey() {
		
		byte[] key = new byte[32];
		
		for(int i = 0; i < 32; i++) {
			
			key[i] = (byte)(maskedKey[i] ^ keyMask[i]);
		}
		
		return key;
	}
	
	public delegate void SaveDataHandler(Stream output);
	
	public delegate bool LoadDataHandler(Stream input);
	
	/// <summary>
	/// Returns false when the temp write fails or any move or replace throws; exceptions are not
	/// passed on to the caller.
	/// </summary>
	public static bool SaveDataWithBackup(string filePath, string tempPath, string backupPath, SaveDataHandler saveData, bool encrypted = false) {
		
		try{
			// save to temp path
			if(SaveDataToPath(tempPath, saveData, encrypted)) {
				
				// replace file
				if(!File.Exists(filePath)) {
					
					File.Move(tempPath, filePath);
				}
				else {
					
					File.Replace(tempPath, filePath, backupPath);
				}
				
				return true;
			}
		}
		catch(Exception) {}
		
		return false;
	}

    private static bool SaveDataToPath(string filePath, SaveDataHandler saveData, bool encrypted = false)
    {

        try
        {
            using (var output = File.Create(filePath))
            {
                if (encrypted)
                {
                    // A new RijndaelManaged instance makes a random IV, which is written ahead of
                    // the ciphertext so that loading can read it back.
                    using (RijndaelManaged algorithm = new RijndaelManaged())
                    {
						
						// write IV to stream
						output.Write(algorithm.IV, 0, 16);
						
						// set cryptoKey
						algorithm.Key = GetCryptoKey();
                        ICryptoTransform transform = algorithm.CreateEncryptor(algorithm.Key, algorithm.IV);
                        using (var tempStream = new CryptoStream(output, transform, CryptoStreamMode.Write))
                        {
                            saveData(tempStream);
                            // Closing the CryptoStream flushes the final padded block into the
                            // file before the FileStream is disposed.
                            tempStream.Close();
                        }
                    }
                }
                else
                {
                    saveData(output);
                    output.Close();
                }
            }
        }
        catch
        {
            return false;
        }

        return true;
    }


    public static bool LoadDataOrBackup(string filePath, string tempPath, string backupPath, LoadDataHandler loadData, bool encrypted = false)
	{
		if(LoadDataFromPath(filePath, loadData, encrypted)) {
			
			return true; // load succeeded
		}
		
		// A temp file that loads is promoted to the main path, with any existing main file moved
		// to the backup path.
		if(LoadDataFromPath(tempPath, loadData, encrypted)) {
			
			if(!File.Exists(filePath)) {

				File.Move(tempPath, filePath);
			}
			else {
				
				File.Replace(tempPath, filePath, backupPath);
			}
			
			return true; // load succeeded
		}

		if(LoadDataFromPath(backupPath, loadData, encrypted)) {
			
			return true; // load succeeded
		}
		
		// load failed
		return false;
	}


    private static bool LoadDataFromPath(string filePath, LoadDataHandler loadData, bool encrypted = false)
    {

        bool success = false;

        try
        {
		
			// A missing file counts as a failed load, so LoadDataOrBackup goes on to the next
			// path.
			if (!File.Exists(filePath)) return false;

            using (var input = File.OpenRead(filePath))
            {
                if (encrypted)
                {
                    using (RijndaelManaged algorithm = new RijndaelManaged())
                    {
						// The first 16 bytes are the IV written by SaveDataToPath; everything
						// after them is ciphertext, read through the decryptor.
						byte[] IV = new byte[16];
						
						input.Read(IV, 0, 16);
						
						algorithm.Key = GetCryptoKey();
						algorithm.IV = IV;
						
                        ICryptoTransform transform = algorithm.CreateDecryptor(algorithm.Key, algorithm.IV);
                        using (var tempStream = new CryptoStream(input, transform, CryptoStreamMode.Read))
                        {
                            success = loadData(tempStream);
                            tempStream.Close();
                        }
                    }
                }
                else
                {
                    success = loadData(input);
                    input.Close();
                }
            }
        }
        catch (Exception)
        {
			return false;
        }


        // Success is the handler's own verdict, and any exception, such as bad padding from a
        // wrong key or corrupt data, returns false.
        return success;
    }

}

using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace jalneLin.Filing.CommonLayer.Core.IO
{
    /// <summary>
    /// The DES key and IV both come from the first eight characters of the file name, so a renamed
    /// file can no longer be decrypted.
    /// </summary>
    public class FileEncryption
    {
        public static void Encrypt(Stream inStream, string outputFileName)
        {

            string[] parts = outputFileName.Split('\\', '/');
            // A name shorter than eight characters throws here. ASCII gives one byte per
            // character, which is the eight bytes DES needs.
            string encryption_key = parts[parts.Length-1].Substring(0,8);

            using FileStream outFile = new FileStream(outputFileName, FileMode.Create, FileAccess.Write);

            // The input must be seekable, and it is always read from its start, whatever its
            // current position.
            inStream.Seek(0, SeekOrigin.Begin);

            // Create a new instance of the DESCryptoServiceProvider class.
            DESCryptoServiceProvider provider = new DESCryptoServiceProvider
            {
                Key = Encoding.ASCII.GetBytes(encryption_key),
                IV = Encoding.ASCII.GetBytes(encryption_key),
            };

            // Create a new encryptor from the current instance.
            ICryptoTransform transform = provider.CreateEncryptor();

            // Create cryptographic stream with the specified buffer size.
            using CryptoStream outStream = new CryptoStream(outFile, transform, CryptoStreamMode.Write);

            // The whole input is held in memory at once.
            byte[] bin = new byte[inStream.Length];
            inStream.Read(bin, 0, bin.Length);

            outStream.Write(bin, 0, bin.Length);

            // Let the outStream know you are done.
            outStream.Close();

            // The crypto stream is closed first so its final padded block reaches the file.
            outFile.Close();
        }

        /// <summary>
        /// The caller owns the returned stream, and disposing it also closes the file. It can only
        /// be read forward.
        /// </summary>
        public static Stream Decrypt(string inputFileName)
        {
            string[] parts = inputFileName.Split('\\', '/');
            string encryption_key = parts[parts.Length - 1].Substring(0, 8);

            // Create a new instance of the DESCryptoServiceProvider class.
            DESCryptoServiceProvider provider = new DESCryptoServiceProvider
            {
                Key = Encoding.ASCII.GetBytes(encryption_key),
                IV = Encoding.ASCII.GetBytes(encryption_key)
            };

            FileStream inFile =
                new FileStream(inputFileName, FileMode.Open, FileAccess.Read);

            // Create a decryptor from the current instance.
            ICryptoTransform transform = provider.CreateDecryptor();

            // Create cryptographic stream with the specified buffer size.
            CryptoStream inStream =
                new CryptoStream(inFile, transform, CryptoStreamMode.Read);

            return inStream;
        }
    }
}

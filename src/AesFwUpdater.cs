namespace FWUpdater
{
  using System.Security.Cryptography;

  /// <summary>
  /// AES decryption of the blocks of an F0 update image
  /// </summary>
  public static class AesFwUpdater
  {
    /// <summary>
    /// AES-128-CBC without padding
    /// </summary>
    public static byte[] Decrypt_Aes(byte[] data, byte[] key, byte[] iv)
    {
      using (Aes aes = Aes.Create())
      {
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.None;
        using (ICryptoTransform decryptor = aes.CreateDecryptor(key, iv))
        {
          return decryptor.TransformFinalBlock(data, 0, data.Length);
        }
      }
    }
  }
}

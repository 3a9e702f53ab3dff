/*
 * Builds update images byte by byte in the layouts the updater checks. F0 bodies are split into
 * blocks, each AES-encrypted under a key hashed from the version, and the whole image ends in
 * SHA-256. F1/F3 bodies and F2 bundles end in CRC16, and F1 bodies can carry BIB records. Save
 * puts an image in the temp folder for the window's file picker. Crc16 runs the Crc class over the
 * bytes.
 */
namespace FWUpdater.Tests
{
  using System;
  using System.IO;
  using System.Linq;
  using System.Security.Cryptography;
  using System.Text;

  /// <summary>
  /// builds update images in the layouts that the updater's image checks read
  /// </summary>
  internal static class Images
  {
    /// <summary>
    /// Eight bytes every body built here starts with.
    /// </summary>
    public static readonly byte[] Magic = { 0x41, 0x42, 0x55, 0x53, 0x46, 0x57, 0x55, 0x50 };

    /// <summary>
    /// F0 body: header, trailer (block size), version, data size, then blocks each AES-CBC
    /// on its own under SHA-256(version): FW size and CRC, then address and FW data
    /// </summary>
    public static byte[] F0Body(byte deviceId, string version, byte[] fw, uint address, int blockSize)
    {
      byte[] header = Magic.Concat(new byte[] { 0, deviceId, 0, 0, 0, 0, 0, 0 }).ToArray();
      // Byte 15 is still 0 when summed, so the checksum makes all 16 header bytes sum to 0 modulo
      // 256.
      header[15] = Checksum(header);
      byte[] trailer = new byte[36];
      trailer[33] = (byte)blockSize;
      trailer[34] = (byte)(blockSize >> 8);
      trailer[35] = Checksum(trailer);
      byte[] versionField = Field(version);
      byte[] hash = SHA256.Create().ComputeHash(versionField);
      // Each block gives its first 4 bytes to the load address: 64-byte blocks carry 60 FW bytes,
      // and 500 bytes of FW need (500+59)/60 = 9 blocks.
      int chunk = blockSize - 4;
      int blocks = (fw.Length + chunk - 1) / chunk;
      // The first block carries no FW: FW length at offset 32, CRC16 at 36, the rest zero.
      byte[] first = new byte[blockSize];
      BitConverter.GetBytes(fw.Length).CopyTo(first, 32);
      BitConverter.GetBytes(Crc16(fw)).CopyTo(first, 36);
      // Unencrypted part is header 16 + trailer 36 + version 16 + data size 4 = 72 bytes. The data
      // size is the padded size, 9 × 60 = 540 for 500 bytes.
      byte[] body = header.Concat(trailer).Concat(versionField).Concat(BitConverter.GetBytes(blocks * chunk)).Concat(Encrypt(first, hash)).ToArray();
      for (int i = 0; i < blocks; i++)
      {
        byte[] block = new byte[blockSize];
        BitConverter.GetBytes(address + (uint)(i * chunk)).CopyTo(block, 0);
        // The last block gets only what remains, 500 − 480 = 20 bytes, and stays zero behind it.
        Array.Copy(fw, i * chunk, block, 4, Math.Min(chunk, fw.Length - (i * chunk)));
        body = body.Concat(Encrypt(block, hash)).ToArray();
      }
      return body;
    }

    public static byte[] F0(byte[] body)
    {
      // Appends the 32-byte SHA-256 of the whole body.
      return body.Concat(SHA256.Create().ComputeHash(body)).ToArray();
    }

    /// <summary>
    /// F1/F3 body: versions and limits, block size, FW, then the BIB version and records
    /// </summary>
    public static byte[] F1Body(byte deviceId, string minVersion, string minHw, ushort blockSize, string version, byte[] fw, string bibVersion, byte[] bibRecords)
    {
      // minVersion is written into two fields. An empty BIB section still takes 20 bytes: a
      // 16-byte version and a 4-byte length.
      return Magic.Concat(new byte[] { 1, deviceId, 0, 0, 0, 0 })
        .Concat(Field(minVersion)).Concat(Field(minVersion)).Concat(Field(minHw)).Concat(Field("01.00.00"))
        .Concat(BitConverter.GetBytes(blockSize)).Concat(Field(version)).Concat(BitConverter.GetBytes(fw.Length)).Concat(fw)
        .Concat(Field(bibVersion)).Concat(BitConverter.GetBytes(bibRecords.Length)).Concat(bibRecords).ToArray();
    }

    /// <summary>
    /// F2 bundle body: bundle version, device id, the parts' table, the parts
    /// </summary>
    public static byte[] F2Body(string bundleVersion, byte deviceId, params Tuple<byte, byte[]>[] parts)
    {
      // Part count is one byte, then a 5-byte table entry per part (4-byte length, 1-byte id),
      // then the parts in the same order.
      byte[] body = Magic.Concat(new byte[] { 2 }).Concat(Field(bundleVersion)).Concat(new byte[] { deviceId, 0, 0, 0, 0, 0, (byte)parts.Length }).ToArray();
      foreach (Tuple<byte, byte[]> part in parts)
      {
        body = body.Concat(BitConverter.GetBytes(part.Item2.Length)).Concat(new[] { part.Item1 }).ToArray();
      }
      return parts.Aggregate(body, (all, part) => all.Concat(part.Item2).ToArray());
    }

    public static byte[] BibRecord(ushort tag, byte[] data)
    {
      // Tag (2 bytes) and length (4) come in machine byte order. On little-endian hardware, tag
      // 0x1234 with data 1,2,3 gives 34 12 03 00 00 00 01 02 03.
      return BitConverter.GetBytes(tag).Concat(BitConverter.GetBytes(data.Length)).Concat(data).ToArray();
    }

    /// <summary>
    /// F1/F3 and F2 images end in the CRC16 of their body
    /// </summary>
    public static byte[] WithCrc(byte[] body)
    {
      return body.Concat(BitConverter.GetBytes(Crc16(body))).ToArray();
    }

    public static string Save(byte[] image, string name)
    {
      // The name is fixed, so a later Save with the same name overwrites the file.
      string file = Path.Combine(Path.GetTempPath(), name + ".img");
      File.WriteAllBytes(file, image);
      return file;
    }

    public static byte[] Fw(int length)
    {
      // Values are i × 7 cut to a byte (i = 37 gives 259 → 3), so a shifted copy differs
      // everywhere.
      return Enumerable.Range(0, length).Select(i => (byte)(i * 7)).ToArray();
    }

    public static unsafe ushort Crc16(byte[] data)
    {
      fixed (byte* bytes = data)
      {
        return new Crc().Get_crc(bytes, data.Length);
      }
    }

    private static byte[] Field(string text)
    {
      // The text is zero-padded to 16 bytes; CopyTo throws for text longer than 16 bytes.
      byte[] field = new byte[16];
      Encoding.UTF8.GetBytes(text).CopyTo(field, 0);
      return field;
    }

    private static byte Checksum(byte[] data)
    {
      // If the bytes sum to 0x2F3, 0x2F3 % 256 = 0xF3 and 256 − 0xF3 = 0x0D, which brings the sum
      // to 0x300. A sum already at 0 gives 256, which the cast turns into 0.
      return (byte)(256 - (data.Sum(b => b) % 256));
    }

    private static byte[] Encrypt(byte[] block, byte[] hash)
    {
      using (Aes aes = Aes.Create())
      {
        aes.Padding = PaddingMode.None;
        // No padding, so the block length must be a multiple of 16 or the transform throws. The
        // hash's first 16 bytes are the key and the last 16 the IV, so every block restarts CBC
        // from the same IV.
        return aes.CreateEncryptor(hash.Take(16).ToArray(), hash.Skip(16).ToArray()).TransformFinalBlock(block, 0, block.Length);
      }
    }
  }
}

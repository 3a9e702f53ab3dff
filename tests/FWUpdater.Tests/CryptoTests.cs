/*
 * Checks the primitives the protocol rests on: CRC16 against the standard check input, and ECDH on
 * the 192-bit curve. The ECDH part first derives the generator from private key 1. It then has two
 * random keys agree on one secret.
 */
namespace FWUpdater.Tests
{
  using System;
  using System.Runtime.InteropServices;
  using System.Linq;
  using System.Text;
  using Xunit;

  public class CryptoTests
  {
    [Fact]
    public void CrcIsCcittFalse()
    {
      Assert.Equal(0x29B1, Images.Crc16(Encoding.ASCII.GetBytes("123456789")));
    }

    [Fact]
    public void EcdhWorksOnSecp192r1AndBothSidesShareTheSecret()
    {
      byte[] one = new byte[24];
      // Only the last byte is set, so as a big-endian scalar the key is 1 and the public point
      // must be the generator.
      one[23] = 1;
      EccPoint generator = new EccPoint();
      Ecdh.Ecc_make_key(ref generator, one);
      Assert.Equal("188DA80EB03090F67CBF20EB43A18800F4FF0AFD82FF1012", BitConverter.ToString(generator.x).Replace("-", ""));
      Assert.Equal("07192B95FFC8DA78631011ED6B24CDD573F977A11E794811", BitConverter.ToString(generator.y).Replace("-", ""));

      // Two GUIDs give 32 bytes, of which 24 make a 192-bit private key.
      byte[] a = Guid.NewGuid().ToByteArray().Concat(Guid.NewGuid().ToByteArray()).Take(24).ToArray();
      byte[] b = Guid.NewGuid().ToByteArray().Concat(Guid.NewGuid().ToByteArray()).Take(24).ToArray();
      Assert.Equal(Shared(a, b), Shared(b, a));
    }

    /// <summary>
    /// Computes own-private times other-public; the private key goes through unmanaged memory and
    /// the 48-byte result comes back as an array.
    /// </summary>
    private static byte[] Shared(byte[] own, byte[] other)
    {
      EccPoint otherKey = new EccPoint();
      Ecdh.Ecc_make_key(ref otherKey, other);
      IntPtr secret = Marshal.AllocHGlobal(24);
      IntPtr shared = Marshal.AllocHGlobal(48);
      Marshal.Copy(own, 0, secret, 24);
      Ecdh.Ecc_shared_secret(shared, ref otherKey, secret);
      byte[] result = new byte[48];
      Marshal.Copy(shared, result, 0, 48);
      Marshal.FreeHGlobal(secret);
      Marshal.FreeHGlobal(shared);
      return result;
    }
  }
}

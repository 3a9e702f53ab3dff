namespace FWUpdater
{
  using System;
  using System.Runtime.InteropServices;
  using Org.BouncyCastle.Asn1.Sec;
  using Org.BouncyCastle.Asn1.X9;
  using Org.BouncyCastle.Math;
  using Org.BouncyCastle.Math.EC;

  /// <summary>
  /// point of the curve secp192r1, coordinates big-endian
  /// </summary>
  public struct EccPoint
  {
    public byte[] x;
    public byte[] y;
  }

  /// <summary>
  /// ECDH on secp192r1 for the association with the device
  /// </summary>
  public static class Ecdh
  {
    private const int KeySize = 24;
    private static readonly X9ECParameters Curve = SecNamedCurves.GetByName("secp192r1");

    /// <summary>
    /// fills p with the public key of the private key
    /// </summary>
    public static void Ecc_make_key(ref EccPoint p, byte[] privateKey)
    {
      ECPoint pub = Curve.G.Multiply(PrivateKey(privateKey)).Normalize();
      p.x = pub.AffineXCoord.GetEncoded();
      p.y = pub.AffineYCoord.GetEncoded();
    }

    /// <summary>
    /// writes x then y of secret * q to the 48 bytes at shared
    /// </summary>
    public static void Ecc_shared_secret(IntPtr shared, ref EccPoint q, IntPtr secret)
    {
      byte[] privateKey = new byte[KeySize];
      Marshal.Copy(secret, privateKey, 0, KeySize);
      ECPoint point = Curve.Curve.CreatePoint(new BigInteger(1, q.x), new BigInteger(1, q.y));
      ECPoint product = point.Multiply(PrivateKey(privateKey)).Normalize();
      Marshal.Copy(product.AffineXCoord.GetEncoded(), 0, shared, KeySize);
      Marshal.Copy(product.AffineYCoord.GetEncoded(), 0, shared + KeySize, KeySize);
    }

    private static BigInteger PrivateKey(byte[] privateKey)
    {
      return new BigInteger(1, privateKey).Mod(Curve.N);
    }
  }
}

using System;
using System.Security.Cryptography;
using System.Text;
using Devart.Cryptography;
using Devart.Cryptography.PKI;
using Xunit;

public class KeysTests
{
	/// <summary>
	/// A fixed seed gives the same keys on every run. Lazy makes each key only once and only for
	/// the tests that use it.
	/// </summary>
	static readonly Lazy<RsaPrivateKey> Rsa = new Lazy<RsaPrivateKey>(() => RsaPrivateKey.Generate(1024, new Random(1)));
	static readonly Lazy<DsaPrivateKey> Dsa = new Lazy<DsaPrivateKey>(() => DsaPrivateKey.Generate(1024, new Random(2)));
	static readonly byte[] Data = Encoding.ASCII.GetBytes("signed data");

	static byte[] Sha1(byte[] data) => new SHA1CryptoServiceProvider().ComputeHash(data);

	[Fact]
	public void RsaSignatureChecksWithDotNetAndBack()
	{
		var key = Rsa.Value;
		byte[] signature = key.Sign(Data);
		using (var rsa = new RSACryptoServiceProvider())
		{
			rsa.ImportParameters(key.ExportParameters());
			// The .NET provider accepts the signature as SHA-1 PKCS#1 v1.5, and VerifyDigest below
			// accepts its signature; VerifyDigest reports failure by throwing.
			Assert.True(rsa.VerifyData(Data, new SHA1CryptoServiceProvider(), signature));
			byte[] theirs = rsa.SignData(Data, new SHA1CryptoServiceProvider());
			((RsaPublicKey)key.GetParameters()).VerifyDigest(theirs, Sha1(Data));
		}
		var message = new BigNumber(Sha1(Data));
		var pub = (RsaPublicKey)key.GetParameters();
		// Raw RSA: m^e mod n decrypts back to m, so Decrypt adds and removes no padding.
		Assert.Equal(message.ToByteArrayUnsigned(), key.Decrypt(message.ModPow(pub.Exponent, pub.Modulus).ToByteArrayUnsigned()));
	}

	[Fact]
	public void DsaSignatureChecksWithDotNetAndBack()
	{
		var key = Dsa.Value;
		byte[] hash = Sha1(Data);
		byte[] signature = key.Sign(hash);
		var pub = (DsaPublicKey)key.GetParameters();
		pub.Verify(signature, hash);
		using (var dsa = new DSACryptoServiceProvider())
		{
			// X is imported too, so the .NET provider can sign as well as verify.
			dsa.ImportParameters(new DSAParameters { P = pub.P.ToByteArrayUnsigned(), Q = pub.Q.ToByteArrayUnsigned(), G = pub.G.ToByteArrayUnsigned(), Y = pub.Y.ToByteArrayUnsigned(), X = key.GetPrivateValue().ToByteArrayUnsigned() });
			Assert.True(dsa.VerifySignature(hash, signature));
			pub.Verify(dsa.CreateSignature(hash), hash);
		}
	}

	[Theory]
	[InlineData(true, 0)]
	[InlineData(true, 39)]
	[InlineData(false, 0)]
	[InlineData(false, 39)]
	public void TamperedSignatureFails(bool rsa, int index)
	{
		byte[] hash = Sha1(Data);
		byte[] signature = rsa ? Rsa.Value.Sign(Data) : Dsa.Value.Sign(hash);
		// Flips the lowest bit of the first byte or of byte 39, the last byte of a 40-byte DSA
		// signature.
		signature[index] ^= 1;
		if (rsa)
			Assert.ThrowsAny<CryptographicException>(() => ((RsaPublicKey)Rsa.Value.GetParameters()).VerifyDigest(signature, hash));
		else
			Assert.ThrowsAny<CryptographicException>(() => ((DsaPublicKey)Dsa.Value.GetParameters()).Verify(signature, hash));
	}

	[Theory]
	[InlineData("0201ffffffffffffffff00aa")]
	[InlineData("01ffffffffffffffffffff")]
	[InlineData("01ffffffffffffff00aa")]
	[InlineData("01ffffffffffffff01ff00aa")]
	public void BadPaddingIsRejected(string hex)
	{
		byte[] block = new byte[hex.Length / 2];
		for (int i = 0; i < block.Length; i++)
			block[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
		// Uses the same second argument as the round trip below.
		Assert.ThrowsAny<CryptographicException>(() => Pkcs1Padding.Unpad(new BigNumber(block), 1));
	}

	[Fact]
	public void PaddingRoundTripsAndRefusesLongMessages()
	{
		var message = new BigNumber(new byte[] { 0x30, 1, 2 });
		BigNumber padded = Pkcs1Padding.Pad(message, 16);
		// The 16-byte block starts with a zero byte, which ToByteArrayUnsigned drops, leaving 15.
		Assert.Equal(15, padded.ToByteArrayUnsigned().Length);
		Assert.Equal(message.ToByteArrayUnsigned(), Pkcs1Padding.Unpad(padded, 1).ToByteArrayUnsigned());
		// PKCS#1 padding takes at least 11 bytes, so a 16-byte block holds at most 5: 3 bytes fit
		// and 6 do not.
		Assert.Throws<ArgumentException>(() => Pkcs1Padding.Pad(new BigNumber(new byte[] { 0x30, 1, 2, 3, 4, 5 }), 16));
	}
}

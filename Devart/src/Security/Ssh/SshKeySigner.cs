using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Devart.Cryptography;
using Devart.Cryptography.Ed;
using Devart.Cryptography.PKI;
using Microsoft.Win32;

namespace Devart.Security.Ssh
{
	// A private key as ssh-keygen -m PEM writes it (RSA or DSA, plain or AES-128-CBC encrypted),
	// loaded from a file, key text, a manifest resource or the registry; signs for publickey login.
	internal class SshKeySigner
	{
		private readonly CryptoKeyBase key;

		private SshKeySigner(CryptoKeyBase key)
		{
			this.key = key;
		}

		public static SshKeySigner FromFile(string path, string passphrase)
		{
			return FromKeyText(File.ReadAllBytes(path), passphrase);
		}

		public static SshKeySigner FromResource(string resourceName, string passphrase)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				using (Stream stream = assembly.IsDynamic ? null : assembly.GetManifestResourceStream(resourceName))
				{
					if (stream != null)
					{
						byte[] bytes = new byte[stream.Length];
						SshBinary.ReadExactly(stream, bytes, 0, bytes.Length);
						return FromKeyText(bytes, passphrase);
					}
				}
			}
			throw new SshException("key resource " + resourceName + " is not found");
		}

		// name is a registry key path (HKEY_CURRENT_USER\...) whose default value holds the key.
		public static SshKeySigner FromRegistry(string name, string passphrase)
		{
			object value = Registry.GetValue(name, "", null);
			if (value == null)
			{
				throw new SshException("key " + name + " is not found in the registry");
			}
			return FromKeyText(value as byte[] ?? Encoding.ASCII.GetBytes(value.ToString()), passphrase);
		}

		public static SshKeySigner FromKeyText(byte[] keyText, string passphrase)
		{
			string text = Encoding.ASCII.GetString(keyText);
			bool dsa = text.Contains("-----BEGIN DSA PRIVATE KEY-----");
			if (!dsa && !text.Contains("-----BEGIN RSA PRIVATE KEY-----"))
			{
				throw new SshException("the key is not an RSA or DSA key in PEM format");
			}
			StringBuilder body = new StringBuilder();
			byte[] iv = null;
			foreach (string line in text.Replace("\r", "").Split('\n'))
			{
				if (line.StartsWith("DEK-Info:"))
				{
					string[] info = line.Substring(9).Trim().Split(',');
					if (info[0] != "AES-128-CBC")
					{
						throw new SshException("key cipher " + info[0] + " is not supported");
					}
					iv = EdByteComparer.FromHex(info[1]);
				}
				else if (!line.StartsWith("-----") && line.IndexOf(':') < 0)
				{
					body.Append(line.Trim());
				}
			}
			byte[] der = Convert.FromBase64String(body.ToString());
			if (iv != null)
			{
				der = Decrypt(der, passphrase ?? "", iv);
			}
			BigNumber[] n = ReadIntegers(der);
			if (dsa)
			{
				return new SshKeySigner(new DsaPrivateKey(n[1], n[3], n[2], n[4], n[5]));
			}
			// PKCS#1 gives n, e, d, p, q, dp, dq and q^-1 mod p; RsaPrivateKey takes the inverse of
			// its first prime modulo the second, so the primes go in swapped.
			return new SshKeySigner(new RsaPrivateKey(n[2], n[3], n[1], n[8], n[5], n[4]));
		}

		public PublicKeyAlgorithm GetAlgorithm()
		{
			return key.GetAlgorithm();
		}

		public byte[] GetPublicKeyBlob()
		{
			KeyBlobWriter writer = new KeyBlobWriter();
			writer.WriteString(Encoding.ASCII.GetBytes(SshBlobEncoder.GetAlgorithmName(GetAlgorithm())));
			key.GetParameters().WriteTo(writer);
			return writer.ToArray();
		}

		// ssh-rsa signs the data (SHA-1 inside); ssh-dss signs its SHA-1 hash.
		public byte[] Sign(byte[] data)
		{
			if (GetAlgorithm() == PublicKeyAlgorithm.DSA)
			{
				data = new SHA1CryptoServiceProvider().ComputeHash(data);
			}
			return ((IKeyMaterial)key).Sign(data);
		}

		// OpenSSL's EVP_BytesToKey with MD5 and one round: key = MD5(passphrase || first 8 IV bytes).
		private static byte[] Decrypt(byte[] data, string passphrase, byte[] iv)
		{
			byte[] password = Encoding.UTF8.GetBytes(passphrase);
			byte[] salted = new byte[password.Length + 8];
			Buffer.BlockCopy(password, 0, salted, 0, password.Length);
			Buffer.BlockCopy(iv, 0, salted, password.Length, 8);
			using (Aes aes = Aes.Create())
			using (MD5 md5 = MD5.Create())
			using (ICryptoTransform decryptor = aes.CreateDecryptor(md5.ComputeHash(salted), iv))
			{
				try
				{
					return decryptor.TransformFinalBlock(data, 0, data.Length);
				}
				catch (CryptographicException)
				{
					throw new SshException("the passphrase is wrong");
				}
			}
		}

		// The INTEGERs of a DER SEQUENCE.
		private static BigNumber[] ReadIntegers(byte[] der)
		{
			int position = 0;
			List<BigNumber> numbers = new List<BigNumber>();
			if (der[position++] != 0x30)
			{
				throw new SshException("the key is not a DER sequence");
			}
			ReadLength(der, ref position);
			while (position < der.Length && der[position] == 2)
			{
				position++;
				byte[] value = new byte[ReadLength(der, ref position)];
				Buffer.BlockCopy(der, position, value, 0, value.Length);
				position += value.Length;
				numbers.Add(new BigNumber(value));
			}
			return numbers.ToArray();
		}

		private static int ReadLength(byte[] der, ref int position)
		{
			int length = der[position++];
			if (length < 0x80)
			{
				return length;
			}
			int count = length & 0x7F;
			for (length = 0; count > 0; count--)
			{
				length = length << 8 | der[position++];
			}
			return length;
		}
	}
}

using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TelriDor.MiniAppService.Common
{
	/// <summary>
	/// RSA签名帮助类
	/// </summary>
	public class TTRSAHelper
	{
		/// <summary>
		/// 字符编码，UTF8，GBK等
		/// </summary>
		private readonly Encoding _encoding;
		/// <summary>
		/// 公钥密码服务提供程序
		/// </summary>
		private readonly RSACryptoServiceProvider _publicKeyRsaProvider;
		/// <summary>
		/// 私钥密码服务提供程序
		/// </summary>
		private readonly RSACryptoServiceProvider _privateKeyRsaProvider;
		/// <summary>
		/// hash算法名称，SHA1或SHA256
		/// </summary>
		private readonly string _rsaType;
		//加密签名得到的字符串
		private readonly string pvKey;
		//加密得到的密匙
		private readonly string pbKey;

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="rsaType"></param>
		/// <param name="encoding"></param>
		/// <param name="privateKey">私钥字符Base64串</param>
		/// <param name="publicKey">公钥字符Base64串</param>
		public TTRSAHelper(RSAType rsaType, Encoding encoding, string privateKey, string publicKey=null)
		{
			_encoding = encoding;
			if (!string.IsNullOrEmpty(privateKey))
			{
				pvKey = privateKey;
				// XML keys are tried first; otherwise the key is read as Base64 PKCS#1 DER.
				_privateKeyRsaProvider = createRsaProviderFromXml(pvKey) ?? CreateRsaProviderFromPrivateKey(privateKey);
				 
			}
			if (!string.IsNullOrEmpty(publicKey))
			{
				pbKey = publicKey;

				// Public keys likewise fall back from XML to Base64 X.509 SubjectPublicKeyInfo.
				_publicKeyRsaProvider = createRsaProviderFromXml(pbKey) ?? CreateRsaProviderFromPublicKey(publicKey);
			}
			// RSA2 selects SHA256; every other type signs with SHA1.
			_rsaType = rsaType == RSAType.RSA2 ? "SHA256" : "SHA1";
		}

		#region 解密
		private static byte[] PadLeft(byte[] value, int length)
		{
			if (value.Length >= length)
				return value;
			var padded = new byte[length];
			Buffer.BlockCopy(value, 0, padded, length - value.Length, value.Length);
			return padded;
		}

		private bool CompareBytearrays(byte[] a, byte[] b)
		{
			if (a.Length != b.Length)
				return false;
			int i = 0;
			foreach (byte c in a)
			{
				if (c != b[i])
					return false;
				i++;
			}
			return true;
		}

		/// <summary>
		/// 从私钥得到密匙对
		/// </summary>
		/// <param name="privateKey">私钥</param>
		/// <returns></returns>
		public RSACryptoServiceProvider CreateRsaProviderFromPrivateKey(string privateKey)
		{
			// Parses a PKCS#1 RSAPrivateKey: outer SEQUENCE, version 0, then eight INTEGERs in
			// fixed order.
			var privateKeyBits = Convert.FromBase64String(privateKey);

			var RSA = new RSACryptoServiceProvider();
			var RSAparms = new RSAParameters();

			using (var binr = new BinaryReader(new MemoryStream(privateKeyBits)))
			{
				byte bt = 0;
				ushort twobytes = 0;
				twobytes = binr.ReadUInt16();
				// Read little-endian, so 0x8130 is bytes 30 81: a SEQUENCE with a one-byte length
				// to skip.
				if (twobytes == 0x8130)
					binr.ReadByte();
				else if (twobytes == 0x8230)
					binr.ReadInt16();
				else
					throw new Exception("Unexpected value read binr.ReadUInt16()");

				twobytes = binr.ReadUInt16();
				if (twobytes != 0x0102)
					throw new Exception("Unexpected version");

				bt = binr.ReadByte();
				if (bt != 0x00)
					throw new Exception("Unexpected value read binr.ReadByte()");

				// Order matters: modulus, exponent, D, P, Q, DP, DQ, InverseQ as the format lays
				// them out.
				RSAparms.Modulus = binr.ReadBytes(GetIntegerSize(binr));
				RSAparms.Exponent = binr.ReadBytes(GetIntegerSize(binr));
				int halfLength = (RSAparms.Modulus.Length + 1) / 2;
				RSAparms.D = PadLeft(binr.ReadBytes(GetIntegerSize(binr)), RSAparms.Modulus.Length);
				RSAparms.P = PadLeft(binr.ReadBytes(GetIntegerSize(binr)), halfLength);
				RSAparms.Q = PadLeft(binr.ReadBytes(GetIntegerSize(binr)), halfLength);
				RSAparms.DP = PadLeft(binr.ReadBytes(GetIntegerSize(binr)), halfLength);
				RSAparms.DQ = PadLeft(binr.ReadBytes(GetIntegerSize(binr)), halfLength);
				RSAparms.InverseQ = PadLeft(binr.ReadBytes(GetIntegerSize(binr)), halfLength);
			}
			RSA.ImportParameters(RSAparms);
			return RSA;
		}
		/// <summary>
		/// 从公钥得到密匙对
		/// </summary>
		/// <param name="publicKeyString"></param>
		/// <returns></returns>
		public RSACryptoServiceProvider CreateRsaProviderFromPublicKey(string publicKeyString)
		{
			// encoded OID sequence for  PKCS #1 rsaEncryption szOID_RSA_RSA = "1.2.840.113549.1.1.1"
			byte[] seqOid = { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 };
			// Walks the SubjectPublicKeyInfo; any unexpected tag yields null rather than an
			// exception.
			byte[] seq = new byte[15];

			var x509key = Convert.FromBase64String(publicKeyString);

			// ---------  Set up stream to read the asn.1 encoded SubjectPublicKeyInfo blob  ------
			using (MemoryStream mem = new MemoryStream(x509key))
			{
				using (BinaryReader binr = new BinaryReader(mem))  //wrap Memory Stream with BinaryReader for easy reading
				{
					byte bt = 0;
					ushort twobytes = 0;

					twobytes = binr.ReadUInt16();
					if (twobytes == 0x8130) //data read as little endian order (actual data order for Sequence is 30 81)
						binr.ReadByte();	//advance 1 byte
					else if (twobytes == 0x8230)
						binr.ReadInt16();	//advance 2 bytes
					else
						return null;

					seq = binr.ReadBytes(15);       //read the Sequence OID
					if (!CompareBytearrays(seq, seqOid))    //make sure Sequence for OID is correct
						return null;

					twobytes = binr.ReadUInt16();
					if (twobytes == 0x8103) //data read as little endian order (actual data order for Bit String is 03 81)
						binr.ReadByte();	//advance 1 byte
					else if (twobytes == 0x8203)
						binr.ReadInt16();	//advance 2 bytes
					else
						return null;

					bt = binr.ReadByte();
					if (bt != 0x00)     //expect null byte next
						return null;

					twobytes = binr.ReadUInt16();
					if (twobytes == 0x8130) //data read as little endian order (actual data order for Sequence is 30 81)
						binr.ReadByte();	//advance 1 byte
					else if (twobytes == 0x8230)
						binr.ReadInt16();	//advance 2 bytes
					else
						return null;

					twobytes = binr.ReadUInt16();
					byte lowbyte = 0x00;
					byte highbyte = 0x00;

					if (twobytes == 0x8102) //data read as little endian order (actual data order for Integer is 02 81)
						lowbyte = binr.ReadByte();  // read next bytes which is bytes in modulus
					else if (twobytes == 0x8202)
					{
						highbyte = binr.ReadByte(); //advance 2 bytes
						lowbyte = binr.ReadByte();
					}
					else
						return null;
					// Length bytes are big-endian in ASN.1, so they are swapped for BitConverter;
					// e.g. 01 01 gives 257.
					byte[] modint = { lowbyte, highbyte, 0x00, 0x00 };   //reverse byte order since asn.1 key uses big endian order
					int modsize = BitConverter.ToInt32(modint, 0);

					int firstbyte = binr.PeekChar();
					// A leading zero only keeps the INTEGER positive; dropping it leaves e.g. a
					// 256-byte modulus for 2048 bits.
					if (firstbyte == 0x00)
					{   //if first byte (highest order) of modulus is zero, don't include it
						binr.ReadByte();    //skip this null byte
						modsize -= 1;   //reduce modulus buffer size by 1
					}

					byte[] modulus = binr.ReadBytes(modsize);   //read the modulus bytes

					if (binr.ReadByte() != 0x02)            //expect an Integer for the exponent data
						return null;
					// The exponent length fits in one byte, as for the usual 3 bytes of 65537.
					int expbytes = (int)binr.ReadByte();        // should only need one byte for actual exponent data (for all useful values)
					byte[] exponent = binr.ReadBytes(expbytes);

					// ------- create RSACryptoServiceProvider instance and initialize with public key -----
					RSAParameters RSAKeyInfo = new RSAParameters();
					RSAKeyInfo.Modulus = modulus;
					RSAKeyInfo.Exponent = exponent;
					RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
					RSA.ImportParameters(RSAKeyInfo);
					return RSA;
				}
			}
		}
		#endregion

		/// <summary>
		/// 是否可读取
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public static bool IsRSAXml(string key)
		{
			// Any key containing <RSAKeyValue>, in any case, is treated as XML.
			string value = "<RSAKeyValue>";
			return key.Trim().ToLower().IndexOf(value.Trim().ToLower()) >= 0;
		}

		

		/// <summary>
		/// 使用RSA私钥解密
		/// </summary>
		/// <param name="cipherText"></param>
		/// <returns></returns>
		/// <exception cref="Exception"></exception>
		public string Decrypt(string cipherText)
		{
			if (_privateKeyRsaProvider == null)
			{
				throw new Exception("_privateKeyRsaProvider is null");
			}
			// PKCS#1 v1.5 padding, since fOAEP is false; the plain text is read as UTF-8 whatever
			// _encoding is.
			return Encoding.UTF8.GetString(_privateKeyRsaProvider.Decrypt(Convert.FromBase64String(cipherText), false));
		}

		/// <summary>
		/// 使用RSA公钥加密
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		/// <exception cref="Exception"></exception>
		public string Encrypt(string text)
		{
			if (_publicKeyRsaProvider == null)
			{
				throw new Exception("_publicKeyRsaProvider is null");
			}
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			// Text longer than the key size minus 11 bytes fails to encrypt.
			return Convert.ToBase64String(_publicKeyRsaProvider.Encrypt(bytes, false));
		}

		/// <summary>
		/// Returns an INTEGER's length less its leading zeros and leaves the stream at the first
		/// significant byte.
		/// </summary>
		private int GetIntegerSize(BinaryReader binr)
		{
			byte bt = 0;
			int count = 0;
			bt = binr.ReadByte();
			// A wrong tag gives 0, so the matching field is read as empty.
			if (bt != 0x02)
			{
				return 0;
			}

			bt = binr.ReadByte();

			if (bt == 0x81)
			{
				count = binr.ReadByte(); // data size in next byte
			}
			else if (bt == 0x82)
			{
				var highbyte = binr.ReadByte(); // data size in next 2 bytes
				var lowbyte = binr.ReadByte();
				byte[] modint = { lowbyte, highbyte, 0x00, 0x00 };
				count = BitConverter.ToInt32(modint, 0);
			}
			else
			{
				count = bt; // we already have the data size
			}

			while (binr.ReadByte() == 0x00)
			{
				//remove high order zeros in data
				count -= 1;
			}
			// The loop read one non-zero byte too many, so step back to it.
			binr.BaseStream.Seek(-1, SeekOrigin.Current);
			//last ReadByte wasn't a removed zero, so back up a byte
			return count;
		}

		
		/// <summary>
		/// 按SHA1WithRSA或SHA256WithRSA签名
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public string Sign(string data)
		{
			byte[] bytes = _encoding.GetBytes(data);
			// Needs a private key; without one the provider is null and this throws.
			var signData = _privateKeyRsaProvider.SignData(bytes, _rsaType);
			return Convert.ToBase64String(signData);
		}

		/// <summary>
		/// 验证
		/// </summary>
		/// <param name="data"></param>
		/// <param name="sign"></param>
		/// <returns></returns>
		public bool Verify(string data, string sign)
		{
			byte[] bytes = _encoding.GetBytes(data);
			byte[] signBytes = Convert.FromBase64String(sign);
			// Needs a public key, and uses the same hash and text encoding as Sign.
			var veryfy = _publicKeyRsaProvider.VerifyData(bytes, _rsaType, signBytes);
			return veryfy;
		}

		private System.Security.Cryptography.RSACryptoServiceProvider createRsaProviderFromXml(string xml)
		{
			if (!IsRSAXml(xml))
				return null;
            else
            {
				// The key size here is only an initial value; FromXmlString replaces it with the
				// size in the XML.
				RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(_rsaType == "SHA256"?2048:1024);
				rsaProvider.FromXmlString(xml);
                return rsaProvider;

			}
		}
	}
}

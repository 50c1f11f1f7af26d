// Remakes the six encrypted settings of src/Properties/Resources.resx for this machine (the server replacement on
// 127.0.0.1), in the format gPublic.MakeResources reads: Base64 of SM4/CBC/PKCS7 with key and IV taken from the
// SHA-256 of the PNG_Splash1 image saved as BMP. Run as: mono CloudBiddingServer.exe --make-resources <repoRoot>
// The server's RSA key pair and the 32-character file key live in stubs/Server/keys/ and are generated when absent.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace CloudBiddingServer
{
	/// <summary>
	/// 生成资源文件中加密的六个设置
	/// </summary>
	public static class MakeResources
	{
		public const string HttpServerUri = "http://127.0.0.1:18080";
		public const string HttpServerTYCUri = "http://127.0.0.1:18080/tyc";
		public const string HttpServerJGHFPUri = "http://127.0.0.1:18080/fp";
		public const string MailConfig = "127.0.0.1/2525/false/client@localhost/none/errors@localhost";

		public const string PrivateKeyFile = "rsa_private.txt";
		public const string PublicKeyFile = "rsa_public.txt";
		public const string FileKeyFile = "filekey.txt";

		/// <summary>
		/// 重写 src/Properties/Resources.resx 中的六个设置；返回进程退出码
		/// </summary>
		public static int Run(string repoRoot)
		{
			try
			{
				string keysDir = Path.Combine(repoRoot, "stubs", "Server", "keys");
				string propertiesDir = Path.Combine(repoRoot, "src", "Properties");
				string resxPath = Path.Combine(propertiesDir, "Resources.resx");
				EnsureKeys(keysDir);
				string fileKey = File.ReadAllText(Path.Combine(keysDir, FileKeyFile)).Trim();
				string publicKey = File.ReadAllText(Path.Combine(keysDir, PublicKeyFile)).Trim();

				GetKeyIV(Path.Combine(propertiesDir, "PNG_Splash1.png"), out byte[] key, out byte[] iv);
				var values = new Dictionary<string, string>
				{
					{ "FileKey_云投标工程文件辅助工具", fileKey },
					{ "HttpRequestRSAPublicKey", publicKey },
					{ "HttpServerUri", HttpServerUri },
					{ "HttpServerTYCUri", HttpServerTYCUri },
					{ "MailConfig", MailConfig },
					{ "HttpServerJGHFPUri", HttpServerJGHFPUri },
				};

				var doc = XDocument.Load(resxPath, LoadOptions.PreserveWhitespace);
				foreach (var pair in values)
				{
					var data = doc.Root.Elements("data").FirstOrDefault(e => (string)e.Attribute("name") == pair.Key);
					if (data == null)
					{
						data = new XElement("data", new XAttribute("name", pair.Key), new XAttribute(XNamespace.Xml + "space", "preserve"), new XElement("value"));
						doc.Root.Add(data);
					}
					data.SetElementValue("value", Encrypt(pair.Value, key, iv));
				}
				using (var writer = XmlWriter.Create(resxPath, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
				{
					doc.Save(writer);
				}
				Console.WriteLine("Resources.resx: 6 settings written to " + resxPath);
				return 0;
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("make-resources failed: " + ex.Message);
				return 1;
			}
		}

		/// <summary>
		/// 与 gPublic.MakeResources 相同：PNG_Splash1 另存为 BMP 后取 SHA-256，前16字节为密钥，后16字节为IV
		/// </summary>
		public static void GetKeyIV(string pngPath, out byte[] key, out byte[] iv)
		{
			byte[] hash;
			// The program reads the image from its resources as new Bitmap(stream), so the same is done here.
			using (var file = File.OpenRead(pngPath))
			using (var bitmap = new Bitmap(file))
			using (var stream = new MemoryStream())
			using (var sha = SHA256.Create())
			{
				bitmap.Save(stream, ImageFormat.Bmp);
				stream.Seek(0, SeekOrigin.Begin);
				hash = sha.ComputeHash(stream);
			}
			key = new byte[16];
			iv = new byte[16];
			Array.Copy(hash, 0, key, 0, 16);
			Array.Copy(hash, 16, iv, 0, 16);
		}

		/// <summary>
		/// SM4/CBC/PKCS7 加密 UTF-8 文本，返回 Base64
		/// </summary>
		public static string Encrypt(string text, byte[] key, byte[] iv)
		{
			var cipher = CipherUtilities.GetCipher("SM4/CBC/PKCS7Padding");
			cipher.Init(true, new ParametersWithIV(ParameterUtilities.CreateKeyParameter("SM4", key), iv));
			return Convert.ToBase64String(cipher.DoFinal(Encoding.UTF8.GetBytes(text)));
		}

		/// <summary>
		/// 缺少时生成 RSA 2048 密钥对（私钥 PKCS#8 DER，公钥 X.509 SubjectPublicKeyInfo DER，均为 Base64）和32位文件密钥
		/// </summary>
		public static void EnsureKeys(string keysDir)
		{
			Directory.CreateDirectory(keysDir);
			var random = new SecureRandom();
			string privatePath = Path.Combine(keysDir, PrivateKeyFile);
			string publicPath = Path.Combine(keysDir, PublicKeyFile);
			if (!File.Exists(privatePath) || !File.Exists(publicPath))
			{
				var generator = new RsaKeyPairGenerator();
				generator.Init(new KeyGenerationParameters(random, 2048));
				AsymmetricCipherKeyPair pair = generator.GenerateKeyPair();
				byte[] privateDer = PrivateKeyInfoFactory.CreatePrivateKeyInfo(pair.Private).GetDerEncoded();
				byte[] publicDer = SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(pair.Public).GetDerEncoded();
				File.WriteAllText(privatePath, Convert.ToBase64String(privateDer) + "\n");
				File.WriteAllText(publicPath, Convert.ToBase64String(publicDer) + "\n");
			}
			string fileKeyPath = Path.Combine(keysDir, FileKeyFile);
			if (!File.Exists(fileKeyPath))
			{
				const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
				var sb = new StringBuilder();
				for (int i = 0; i < 32; i++) sb.Append(chars[random.Next(chars.Length)]);
				File.WriteAllText(fileKeyPath, sb.ToString() + "\n");
			}
		}
	}
}

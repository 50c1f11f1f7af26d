// Stand-in for the USB key device SDK (UES.API.UAEKey), a hardware driver that can't run here.
// The "plugged key" is a small JSON file named by the environment variable CBFT_UKEY_FILE:
//   {"CompanyName":"...","CompanyCode":"<credit code>","PIN":"...","SubjectName":"...","CertAlg":"SM2"}
// No variable or no file means no key is plugged. The file is read again on every call, so replacing or
// deleting it while the program runs is plugging in another key or pulling the key out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace UES.API
{
	/// <summary>
	/// USB Key 接口替身。返回码：0000 - 成功；其他 - 失败
	/// </summary>
	public class UAEKey
	{
		/// <summary>
		/// 指向 Key 文件的环境变量名
		/// </summary>
		public const string KeyFileVariable = "CBFT_UKEY_FILE";

		public const string CodeSuccess = "0000";
		public const string CodeNoKey = "1001";
		public const string CodeCompanyMismatch = "1002";
		public const string CodePinError = "1003";
		public const string CodeBadArgument = "1004";

		[DataContract]
		private class KeyFile
		{
			[DataMember] public string CompanyName { get; set; }
			[DataMember] public string CompanyCode { get; set; }
			[DataMember] public string PIN { get; set; }
			[DataMember] public string SubjectName { get; set; }
			[DataMember] public string CertAlg { get; set; }
		}

		[DataContract]
		private class Answer
		{
			[DataMember(Order = 0)] public string Code { get; set; }
			[DataMember(Order = 1)] public string Message { get; set; }
			[DataMember(Order = 2)] public List<Cert> Result { get; set; }
		}

		[DataContract]
		private class Cert
		{
			[DataMember(Order = 0)] public string SubjectName { get; set; }
			[DataMember(Order = 1)] public string CertAlg { get; set; }
		}

		public UAEKey(string config)
		{
		}

		/// <summary>
		/// 校验 PIN：{"PIN": pin}
		/// </summary>
		public string DKC7010(Dictionary<string, dynamic> p)
		{
			var key = ReadKey();
			if (key == null) return Write(CodeNoKey, "未检测到USB Key", null);
			string pin = Arg(p, "PIN");
			if (pin == null) return Write(CodeBadArgument, "缺少参数PIN", null);
			if (!string.Equals(pin, key.PIN ?? "", StringComparison.Ordinal)) return Write(CodePinError, "PIN码错误", null);
			return Write(CodeSuccess, "成功", key);
		}

		/// <summary>
		/// 按企业名称和统一社会信用代码查找证书：{"CompanyName": name, "CompanyCode": code}
		/// </summary>
		public string DKC7012(Dictionary<string, dynamic> p)
		{
			var key = ReadKey();
			if (key == null) return Write(CodeNoKey, "未检测到USB Key", null);
			string name = Arg(p, "CompanyName");
			string code = Arg(p, "CompanyCode");
			if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(code)) return Write(CodeBadArgument, "缺少参数CompanyName或CompanyCode", null);
			if (!string.Equals(name.Trim(), (key.CompanyName ?? "").Trim(), StringComparison.Ordinal)
				|| !string.Equals(code.Trim(), (key.CompanyCode ?? "").Trim(), StringComparison.OrdinalIgnoreCase))
			{
				return Write(CodeCompanyMismatch, "USB Key中没有该企业的证书", null);
			}
			return Write(CodeSuccess, "成功", key);
		}

		private static string Arg(Dictionary<string, dynamic> p, string name)
		{
			if (p == null || !p.TryGetValue(name, out dynamic value)) return null;
			object o = value;
			return o == null ? null : Convert.ToString(o);
		}

		/// <summary>
		/// 读取插入的 Key；没有设置变量或文件不存在时返回 null
		/// </summary>
		private static KeyFile ReadKey()
		{
			string path = Environment.GetEnvironmentVariable(KeyFileVariable);
			if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return null;
			try
			{
				using (var stream = File.OpenRead(path))
				{
					return (KeyFile)new DataContractJsonSerializer(typeof(KeyFile)).ReadObject(stream);
				}
			}
			catch (Exception)
			{
				return null;
			}
		}

		private static string Write(string code, string message, KeyFile key)
		{
			var answer = new Answer
			{
				Code = code,
				Message = message,
				Result = key == null ? null : new List<Cert> { new Cert { SubjectName = key.SubjectName, CertAlg = key.CertAlg } }
			};
			using (var stream = new MemoryStream())
			{
				new DataContractJsonSerializer(typeof(Answer)).WriteObject(stream, answer);
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}
	}
}

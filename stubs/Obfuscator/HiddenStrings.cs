// Stand-in for the obfuscator's runtime (hidden string table and start-up check) that the original build carried.
// The original string table is not here and is not decoded: every call answers the number it was given, as text.
namespace vJiGl01UUJfXfNWas3
{
	/// <summary>
	/// 隐藏字符串表的替身：返回编号本身的文本
	/// </summary>
	public static class DyyVDbaRvM1YfIq9il
	{
		public static string KX0HrYNeb(int n)
		{
			return n.ToString();
		}
	}
}

namespace ProtectedStrings
{
	/// <summary>
	/// 隐藏字符串表的另一入口，转到同一替身
	/// </summary>
	public static class Decoder
	{
		public static string Get(int n)
		{
			return vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(n);
		}
	}
}

/// <summary>
/// 隐藏字符串表的另一入口，转到同一替身
/// </summary>
public static class GLOC
{
	public static string T(int n)
	{
		return vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(n);
	}
}

namespace cH8IXcwQY4Peh2qpAn
{
	/// <summary>
	/// 混淆器启动检查的替身：不做任何事
	/// </summary>
	public static class xrUtBVoaXtCT6B0w6a
	{
		public static void JhivYiozG0x7w()
		{
		}
	}
}

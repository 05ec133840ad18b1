// Stand-in for YUICompressor.NET, which no registry here serves: the minifying is handed on to NUglify.
using NUglify;

namespace Yahoo.Yui.Compressor
{
	public abstract class Compressor
	{
		public abstract string Compress(string source);
	}

	public class JavaScriptCompressor : Compressor
	{
		public override string Compress(string source)
		{
			return Uglify.Js(source).Code;
		}
	}
}

/*
 * Token carries a text value with its file, line and column; it converts implicitly to its text,
 * and ToString prefixes the text with its position.
 */
namespace Quavono.Framework.Code
{
	public struct Token
	{
		private string FValue;
		private string FFile;
		private int FLineNo;
		private int FColumn;
		
		public Token(string value,string file,int lineno,int column)
		{
			FValue=value;
			FFile=file;
			FLineNo=lineno;
			FColumn=column;
		}
		
		public static implicit operator string(Token token)
		{
			return token.FValue;
		}
		
		public override string ToString ()
		{
			return FFile+" ("+FLineNo+", "+FColumn+") "+FValue;
		}
	}
}

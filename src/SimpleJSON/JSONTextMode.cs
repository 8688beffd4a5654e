/*
 * Output layouts for JSON text: compact or indented.
 */
namespace SimpleJSON
{
    public enum JSONTextMode { Compact, Indent }
}

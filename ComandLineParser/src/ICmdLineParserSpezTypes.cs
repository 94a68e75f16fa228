/*
 * Non-generic contract that lets callers hold any converter and call ToTarget the same way.
 */
namespace ComandLineParser
{
    public interface ICmdLineParserSpezTypes
    {
        string InputVal { get; set; }
        CmdLineParser.Error ToTarget(out object target);
    }
}

/*
 * Passes InputVal through unchanged as the target and always returns a default Error.
 */
namespace ComandLineParser
{
    public class CmdLineStringType : CmdLineParserSpezTypes<string>
    {
        public override CmdLineParser.Error ToTarget(out object target)
        {
            target = InputVal;
            return new CmdLineParser.Error();
        }
    }
}

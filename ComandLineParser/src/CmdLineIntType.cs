/*
 * Converts InputVal text into a boxed int for the parser.
 */
namespace ComandLineParser
{
    public class CmdLineIntType : CmdLineParserSpezTypes<int>
    {
        public override CmdLineParser.Error ToTarget(out object target)
        {
            target = null;
            int val;
            // Text such as "12a" or an out-of-range number fails TryParse, so target stays null
            // and ConvError is returned.
            if (!int.TryParse(InputVal, out val))
                return ConvError;
            target = val;
            return new CmdLineParser.Error();
        }
    }
}

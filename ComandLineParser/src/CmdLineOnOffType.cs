/*
 * Maps exactly "on" to true and "off" to false, boxed as a bool; any other value, including "On"
 * or null, gives ConvError and a null target.
 */
namespace ComandLineParser
{
    public class CmdLineOnOffType : CmdLineParserSpezTypes<bool>
    {
        public override CmdLineParser.Error ToTarget(out object target)
        {
            // Starts as a default Error, which is what gets returned when either keyword matches.
            CmdLineParser.Error error = new CmdLineParser.Error();
            target = null;
            try
            {
                if ("on" == InputVal)
                    target = true;
                else if ("off" == InputVal)
                    target = false;
                else
                    error = ConvError;
            }
            catch
            {
                error = new CmdLineParser.Error(CmdLineParser.Error.CommonErrors.ParamError);
            }
            return error;
        }
    }
}

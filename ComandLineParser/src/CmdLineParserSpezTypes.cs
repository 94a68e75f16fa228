/*
 * Base for converters: set InputVal first, then call ToTarget to get the converted value boxed as
 * object.
 */
namespace ComandLineParser
{
    public abstract class CmdLineParserSpezTypes<Target> : ICmdLineParserSpezTypes
    {
        /// <summary>
        /// Builds a fresh ParamError on each access.
        /// </summary>
        public static CmdLineParser.Error ConvError => new CmdLineParser.Error(CmdLineParser.Error.CommonErrors.ParamError);
        public string InputVal { get; set; }
        public abstract CmdLineParser.Error ToTarget(out object target);
    }
}

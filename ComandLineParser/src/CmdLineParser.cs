/*
 * Parses each command-line argument in turn. RunCmd splits it at '$' and finds the first
 * registered Cmd with the same name. It checks the subparameter count, has each subparameter type
 * convert its text, then calls the handler with those same type objects. A failure at any step
 * becomes an Error. Parse raises ErrorEvent with the argument's position and stops with the
 * numeric code unless the subscriber asks to go on. Commands must be in Cmds before Parse runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ComandLineParser
{
    /// <summary>
    /// Runs the commands of a command line. Each argument is "Name" or "Name$sub1$sub2...".
    /// </summary>
    public class CmdLineParser
    {
        public const char SubParSeparator = '$';

        public class Error
        {
            public enum CommonErrors
            {
                /// <summary>
                /// Ok is 0, so Parse's return of 0 always means no stopping error. The other codes
                /// count up in declaration order, so UnknownCommand is 4 and WrongSubParameterCount
                /// is 5.
                /// </summary>
                Ok = 0,
                ParamError,
                SyntaxErrorInSubParameter,
                UsbAdapterNotAvailable,
                UnknownCommand,
                WrongSubParameterCount
            }

            public Error() : this(CommonErrors.Ok)
            {
            }

            public Error(CommonErrors error)
            {
                ErrorCode = error;
            }

            public CommonErrors ErrorCode { get; private set; }
            public bool IsOk => ErrorCode == CommonErrors.Ok;
            public int ErrorCodeAsInt => (int)ErrorCode;
            public override string ToString() => ErrorCode.ToString();
        }

        public delegate Error CommandDelegate(ICmdLineParserSpezTypes[] sps);

        public class Cmd
        {
            public Cmd(string name, CommandDelegate handler, ICmdLineParserSpezTypes[] subParTypes)
            {
                Name = name;
                Handler = handler;
                // A null array means the command takes no subparameters, so only the bare name
                // passes the count check in RunCmd.
                SubParTypes = subParTypes ?? new ICmdLineParserSpezTypes[0];
            }

            public string Name { get; private set; }
            public CommandDelegate Handler { get; private set; }
            public ICmdLineParserSpezTypes[] SubParTypes { get; private set; }
        }

        public class ErrorEventArgs : EventArgs
        {
            /// <summary>
            /// Position of the argument in the command line, from 0.
            /// </summary>
            public int CmdPos { get; set; }
            public string CmdWithSubPars { get; set; }
            public Error Error { get; set; }
            /// <summary>
            /// Set by the handler to go on with the next argument.
            /// </summary>
            public bool IgnoreError { get; set; }
        }

        /// <summary>
        /// Lookup uses the exact, case-sensitive name and takes the first match, so a later Cmd
        /// with a duplicate name never runs.
        /// </summary>
        public ICollection<Cmd> Cmds { get; } = new List<Cmd>();

        public event EventHandler<ErrorEventArgs> ErrorEvent;

        /// <returns>0, or the code of the error that stopped parsing.</returns>
        public int Parse(string[] args)
        {
            for (int pos = 0; pos < args.Length; pos++)
            {
                Error err = RunCmd(args[pos]);
                if (!err.IsOk)
                {
                    var ea = new ErrorEventArgs { CmdPos = pos, CmdWithSubPars = args[pos], Error = err };
                    ErrorEvent?.Invoke(this, ea);
                    // Without a subscriber IgnoreError stays false, so the first failing argument
                    // ends parsing. An empty args array returns 0.
                    if (!ea.IgnoreError)
                        return err.ErrorCodeAsInt;
                }
            }
            return 0;
        }

        Error RunCmd(string arg)
        {
            // "Set$1$2" gives ["Set","1","2"], while "Set$" gives ["Set",""], which counts as one
            // empty subparameter.
            string[] parts = arg.Split(SubParSeparator);
            Cmd cmd = Cmds.FirstOrDefault(c => c.Name == parts[0]);
            if (cmd == null)
                return new Error(Error.CommonErrors.UnknownCommand);
            if (cmd.SubParTypes.Length != parts.Length - 1)
                return new Error(Error.CommonErrors.WrongSubParameterCount);
            for (int i = 0; i < cmd.SubParTypes.Length; i++)
            {
                // The text is stored on the Cmd's own type objects, which the handler then reads;
                // those objects keep the last values between calls.
                cmd.SubParTypes[i].InputVal = parts[i + 1];
                Error err = cmd.SubParTypes[i].ToTarget(out _);
                if (!err.IsOk)
                    return err;
            }
            return cmd.Handler(cmd.SubParTypes);
        }
    }
}

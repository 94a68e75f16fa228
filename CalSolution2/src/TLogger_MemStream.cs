/*
 * ToString converts every byte in the stream, whatever the current position, into UTF-8 text
 * through Conv.StringFromByteArr, so the buffer can be read back as a string.
 */
namespace CalSolution2
{
    using System.IO;
    using System.Linq;
    using System.Text;
    using UtilsStandard;
    using System.Windows;
    using UserControlsLib;

    public partial class TLogger : INotifyPropertyChangedBase
    {
        #region class MemStrDS

        public class MemStrDS : MemoryStream
        {
            public override string ToString()
                => Conv.StringFromByteArr(this.ToArray(), int.MaxValue, Encoding.UTF8);
        }

        #endregion
    }
}

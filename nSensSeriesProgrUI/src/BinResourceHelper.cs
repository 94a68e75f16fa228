/*
 * Exposes a resource embedded in this assembly as a StreamReader through WPF dependency
 * properties. Setting FileName runs a change callback that closes any reader already held and
 * opens a new one on the resource named by the assembly's simple name, a dot and the file name.
 * The result is published through the read-only SReader property, which becomes null when no such
 * resource exists.
 */
using System.IO;
using System.Reflection;
using System.Windows;

namespace nSensSeriesProgrUI {
    public class BinResourceHelper : DependencyObject {

        /// <summary>
        /// Only code holding this key can set SReader, so outside callers see the property as
        /// read-only.
        /// </summary>
        public static readonly DependencyPropertyKey SReaderPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "SReader",
                typeof(StreamReader),
                typeof(BinResourceHelper),
                new UIPropertyMetadata(null)
                );

        public static readonly DependencyProperty SReaderProperty =
            SReaderPropertyKey.DependencyProperty;

        public StreamReader SReader {
            get {
                return
                    (StreamReader) this.GetValue(SReaderProperty);
            }

            private set {
                this.SetValue(SReaderPropertyKey, value);
            }
        }

        public static readonly DependencyProperty FileNameProperty =
            DependencyProperty.Register(
                "FileName",
                typeof(string),
                typeof(BinResourceHelper),
                new UIPropertyMetadata(

                    string.Empty,
                    (dp, ea) => {
                        var aBr = (BinResourceHelper) dp;
                        // Closing first keeps the previous stream from staying open when the name
                        // changes.
                        if (aBr.SReader != null) {
                            aBr.SReader.Close();
                        }

                        aBr.SReader =
                            GetStream(
                                Assembly.GetExecutingAssembly(),
                                (string) ea.NewValue);
                    }
                    )
                );

        public string FileName {
            get {
                return (string) this.GetValue(FileNameProperty);
            }
            set {
                this.SetValue(FileNameProperty, value);
            }
        }

        private static StreamReader GetStream(Assembly assembly, string fileName) {
            // For an assembly named App and file name data.bin, the resource looked up is
            // App.data.bin.
            var S = assembly.GetName().Name + "." + fileName;
            var aStr = assembly.GetManifestResourceStream(S);
            return
                aStr == null
                ? null
                : new StreamReader(aStr);
        }

        public BinResourceHelper() {
        }

        public BinResourceHelper(string Filename)
            : this() {
            this.FileName = Filename;
        }
    }
}

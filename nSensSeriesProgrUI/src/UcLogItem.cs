/*
 * Builds one log row in code, without XAML: a fixed-width bold mark beside wrapping text, where
 * the mark's glyph follows the Result dependency property. Setting Result later, directly or
 * through a binding, updates the row in place.
 */
using System.Windows;
using System.Windows.Controls;

namespace nSensSeriesProgrUI
{
    public enum UcLogItemResult
    {
        None,
        Ok,
        Error
    }

    /// <summary>
    /// One line of the programming log: a mark for its result and the text.
    /// </summary>
    public class UcLogItem : UserControl
    {
        private readonly TextBlock mark = new TextBlock { Width = 18, FontWeight = FontWeights.Bold };

        public static readonly DependencyProperty ResultProperty = DependencyProperty.Register(nameof(Result), typeof(UcLogItemResult), typeof(UcLogItem),
            new PropertyMetadata(UcLogItemResult.None, (dp, ea) => ((UcLogItem)dp).SetMark()));

        public UcLogItemResult Result
        {
            get { return (UcLogItemResult)GetValue(ResultProperty); }
            set { SetValue(ResultProperty, value); }
        }

        public UcLogItem(string text, UcLogItemResult result) : this(text, result, null)
        {
        }

        public UcLogItem(string text, UcLogItemResult result, object tag)
        {
            Tag = tag;
            var panel = new DockPanel();
            panel.Children.Add(mark);
            panel.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap });
            Content = panel;
            Result = result;
            // Needed for None: it equals the property's default, so assigning it raises no change
            // callback and the mark would stay empty. For Ok or Error the glyph is simply set
            // twice.
            SetMark();
        }

        private void SetMark()
        {
            mark.Text = Result == UcLogItemResult.Ok ? "\u2714" : Result == UcLogItemResult.Error ? "\u2716" : "\u2026";
        }
    }
}

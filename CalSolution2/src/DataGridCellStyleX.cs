/*
 * A WPF style for data grid cells whose text colour can be set from code; each new colour replaces
 * the setter added by the previous assignment.
 */
using nLnSChNS;
using System.Collections.Generic;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;
using static UtilsStandard.Units.Time;
using UtilsStandard;

namespace CalSolution2
{
	public class DataGridCellStyleX : Style
	{
		Setter foregroundSetter;
		public Color ForeGroundColor
		{
			set
			{
				// The old setter is removed first, so repeated colour changes do not pile up
				// foreground setters in the style.
				if (foregroundSetter != null)
					Setters.Remove(foregroundSetter);
				foregroundSetter = new Setter(Control.ForegroundProperty,
					new SolidColorBrush(value));
				Setters.Add(foregroundSetter);
			}
		}
		public DataGridCellStyleX()
		{
			TargetType = typeof(DataGridCell);
		}
    }
}

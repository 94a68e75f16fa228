/*
 * A WPF control that shows one sensor channel, built from dependency properties for the channel,
 * its tag, its settings, persistent parameters and commands. Each property-changed callback moves
 * event handlers from the old object to the new one, and those handlers keep two values current:
 * the displayed channel name and IsStatisticsVisible. Statistics visibility is recomputed when
 * ShowStatistics, Opened or the channel statistic changes, and statistic changes are queued on the
 * application dispatcher. Dispose removes the handlers from the current objects, and gaining focus
 * makes this view the selected value of the nearest Selector ancestor.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using nLnSCh;
using UserControlsLib;
using WPF_Helper;
using UtilsStandard;

namespace CalSolution2
{
	/// <summary>
	/// Interaktionslogik für UcDutChannelView.xaml.
	/// </summary>
	/// 
	[SuppressMessage("SonarQube","S3881:Implement IDisposable correctly",Justification="<Pending>")]
	public partial class UcDutChannelView : UserControl,IDisposable
	{
		public UcDutChannelView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Falls back to the base type name while ActualDutChannelName is null or empty.
		/// </summary>
		public override string ToString()
		{
			if (string.IsNullOrEmpty(ActualDutChannelName))
			{
				return base.ToString();
			}
			else
			{
				return ActualDutChannelName;
			}
		}

		/// <summary>
		/// Chains to this() so InitializeComponent runs first. SensChannel must be set before
		/// DutChannelSettings, because the settings callback can fall back to
		/// SensChannel.UsbItemLast when ChannelName is null, and it reads SensChannel without a
		/// null check.
		/// </summary>
		public UcDutChannelView(TSensChannel sensChannel,TUcDutChannelSettings dutChannelSettings,TCommands cmds)
			: this()
		{
			SensChannel = sensChannel;
			DutChannelSettings = dutChannelSettings;
			Cmds = cmds;
		}

		#region Properties

		#region Enable

		#region EnableCheckboxEnabled

		/// <summary>
		/// Defaults to true, so the checkbox stays enabled unless a binding or caller clears it.
		/// </summary>
		public static readonly DependencyProperty EnableCheckboxEnabledProperty = DependencyProperty.Register(
			nameof(EnableCheckboxEnabled),typeof(bool),typeof(UcDutChannelView),new PropertyMetadata(true,(se, ea) => { }));

		/// <summary>
		/// Sets whether checkbox EnableItem is enabled on mainform.
		/// </summary>
		public bool EnableCheckboxEnabled
		{
			get
			{
				return (bool)GetValue(EnableCheckboxEnabledProperty);
			}

			set
			{
				SetValue(EnableCheckboxEnabledProperty,value);
			}
		}

		#endregion

		#endregion

		#region SensChannel(-sensChannel)

		public static readonly DependencyProperty SensChannelProperty = DependencyProperty.Register(
		  nameof(SensChannel),typeof(TSensChannel),typeof(UcDutChannelView),new PropertyMetadata(null,
			(se, ea) =>
			{
				UcDutChannelView self = se as UcDutChannelView;

				// The open-error handler is static, so the popup does not depend on which view
				// receives the event. The previous channel's handlers are removed.
				if (ea.OldValue is TSensChannel old)
				{
					old.OpenError -= SensChannel_OpenError;
					old.PropertyChanged -= self.SensChannel_PropertyChanged;
				}
				self.SensChannel.OpenError += SensChannel_OpenError;
				self.SensChannel.PropertyChanged += self.SensChannel_PropertyChanged;
				// Reads the tag at once, since the new channel may already carry a Tag and no Tag
				// change event will arrive for it.
				self.UpdateSensChannelTag();
			}));

		public TSensChannel SensChannel
		{
			get
			{
				return (TSensChannel)GetValue(SensChannelProperty);
			}

			set
			{
				SetValue(SensChannelProperty,value);
			}
		}

		private void SensChannel_PropertyChanged(object sender,PropertyChangedEventArgs e)
		{
			// Only a change of Tag matters here; the channel's other property changes are ignored.
			if (INotifyPropertyChangedBase.HasChanged(e,nameof(TSensChannel.Tag)))
			{
				UpdateSensChannelTag();
			}
		}

		private void UpdateSensChannelTag()
		{
			// Yields null when there is no channel or when its Tag is not a TSensChannelTag.
			SensChannelTag = SensChannel?.Tag as TSensChannelTag;
		}

		#endregion

		#region SensChannelTag

		#region SensChannelTagPropertyKey 

		/// <summary>
		/// The callback gives the new tag a back-reference to this view. It also moves the
		/// statistic handler from the old tag's statistic to the new one, so visibility follows
		/// whichever statistic is current.
		/// </summary>
		private static readonly DependencyPropertyKey SensChannelTagPropertyKey = DependencyProperty.RegisterReadOnly(
				nameof(SensChannelTag),typeof(TSensChannelTag),typeof(UcDutChannelView),
				new PropertyMetadata(null,
					(se,ea) =>
					{
						UcDutChannelView self = se as UcDutChannelView;

						TChannelStatistic newStatistic = (ea.NewValue as TSensChannelTag)?.Statistic;

						if (ea.NewValue is TSensChannelTag sensChannelTag)
						{
							sensChannelTag.DutChannelView = self;
						}

						if (newStatistic != null)
						{
							newStatistic.PropertyChanged += self.Statistic_PropertyChanged;
						}

						TChannelStatistic oldStatistic = (ea.OldValue as TSensChannelTag)?.Statistic;

						if (oldStatistic != null)
						{
							oldStatistic.PropertyChanged -= self.Statistic_PropertyChanged;
						}
					}));

		#endregion

		public static readonly DependencyProperty SensChannelTagProperty = SensChannelTagPropertyKey.DependencyProperty;

		public TSensChannelTag SensChannelTag
		{
			get
			{
				return (TSensChannelTag)GetValue(SensChannelTagProperty);
			}

			// Written only through the key, in practice by UpdateSensChannelTag.
			private set
			{
				SetValue(SensChannelTagPropertyKey,value);
			}
		}

		private void Statistic_PropertyChanged(object sender,PropertyChangedEventArgs e)
		{
			if (Application.Current != null)
			{
				// Queued on the dispatcher so that the read-only dependency property is written on
				// the UI thread, whatever thread raised the statistic event. Nothing happens when
				// there is no current Application.
				Application.Current.Dispatcher.BeginInvoke(new Action(() => IsStatisticsVisibleSet()));
			}
		}

		#endregion

		#region DutChannelSettings

		/// <summary>
		/// WPF does not run the callback for the default instance, so that default object never
		/// gets the handler. Only an explicitly set value is subscribed.
		/// </summary>
		public static readonly DependencyProperty DutChannelSettingsProperty = DependencyProperty.Register(
		  nameof(DutChannelSettings),typeof(TUcDutChannelSettings),typeof(UcDutChannelView),
			new PropertyMetadata(new TUcDutChannelSettings(),
			(se,ea) =>
			{
				UcDutChannelView self = se as UcDutChannelView;
				TUcDutChannelSettings newCh  = ea.NewValue as TUcDutChannelSettings;
				TUcDutChannelSettings oldCh  = ea.OldValue as TUcDutChannelSettings;

				if (oldCh != null)
				{
					oldCh.PropertyChanged -= self.DutChannelSettings_PropertyChanged;
				}

				if (newCh != null)
				{
					newCh.PropertyChanged += self.DutChannelSettings_PropertyChanged;
					// Runs the handler once for the new object. A null property name is the usual
					// INotifyPropertyChanged signal that all properties changed.
					self.DutChannelSettings_PropertyChanged(newCh,new PropertyChangedEventArgs(null));
				}
			}));

		public TUcDutChannelSettings DutChannelSettings
		{
			get
			{
				return (TUcDutChannelSettings)GetValue(DutChannelSettingsProperty);
			}

			set
			{
				SetValue(DutChannelSettingsProperty,value);
			}
		}

		#endregion

		#region PersPars

		public static readonly DependencyProperty PersParsProperty = DependencyProperty.Register(
			nameof(PersPars),typeof(TPersistentParameters),typeof(UcDutChannelView),new PropertyMetadata(new TPersistentParameters(),
			(se,ea) =>
			{
				UcDutChannelView self = se as UcDutChannelView;
				TPersistentParameters newPars = ea.NewValue as TPersistentParameters;
				TPersistentParameters oldPars = ea.OldValue as TPersistentParameters;

				if (newPars != null)
				{
					newPars.PropertyChanged += self.PersParsPropertyChanged;
				}

				if (oldPars != null)
				{
					oldPars.PropertyChanged -= self.PersParsPropertyChanged;
				}

				// Recomputes at once, since the new parameters may hold a different ShowStatistics
				// than the old ones.
				self.IsStatisticsVisibleSet();
			}));

		public TPersistentParameters PersPars
		{
			get
			{
				return (TPersistentParameters)GetValue(PersParsProperty);
			}

			set
			{
				SetValue(PersParsProperty,value);
			}
		}

		private void PersParsPropertyChanged(object sender,PropertyChangedEventArgs e)
		{
			// Only ShowStatistics affects this view.
			if (INotifyPropertyChangedBase.HasChanged(e,nameof(TPersistentParameters.ShowStatistics)))
			{
				IsStatisticsVisibleSet();
			}
		}

		#endregion

		#region IsStatisticsVisible

		#region IsStatisticsVisiblePropertyKey

		/// <summary>
		/// Reads true until the first recompute replaces it.
		/// </summary>
		private static readonly DependencyPropertyKey IsStatisticsVisiblePropertyKey = DependencyProperty.RegisterReadOnly(
			nameof(IsStatisticsVisible),typeof(bool),typeof(UcDutChannelView),new PropertyMetadata(true));

		public static readonly DependencyProperty IsStatisticsVisibleProperty = IsStatisticsVisiblePropertyKey.DependencyProperty;

		public bool IsStatisticsVisible
		{
			get
			{
				return (bool)GetValue(IsStatisticsVisibleProperty);
			}

			private set
			{
				SetValue(IsStatisticsVisiblePropertyKey,value);
			}
		}

		#endregion

		private void IsStatisticsVisibleSet()
		{
			// The null-conditional chain makes the comparison false whenever the tag, statistic,
			// value list or first entry is missing. For example, with ShowStatistics and Opened
			// both true but no statistic, null > 0 is false and the section is hidden. An ObsTime
			// of 5 would show it. Only the first calculated entry is checked.
			IsStatisticsVisible = PersPars.ShowStatistics && DutChannelSettings.Opened  && SensChannelTag?.Statistic?.CalculatedStatVals?[0]?.ObsTime > 0;
		}

		#endregion

		#region DutChannelSettings

		#region Opened

		private void DutChannelSettings_PropertyChanged(object sender,PropertyChangedEventArgs e)
		{
			UcDutChannelView self = this;
			TUcDutChannelSettings c = sender as TUcDutChannelSettings;
			if (INotifyPropertyChangedBase.HasChanged(e,nameof(TUcDutChannelSettings.ChannelName)))
			{
				// A non-null ChannelName wins. Otherwise the name comes from the channel's last
				// USB item, which itself may be null.
				if (c?.ChannelName != null)
				{
					self.ActualDutChannelName = DutChannelSettings.ChannelName;
				}
				else
				{
					self.ActualDutChannelName = self.SensChannel.UsbItemLast?.ToString();
				}
			}

			// Opened is one of the three inputs to statistics visibility.
			if (INotifyPropertyChangedBase.HasChanged(e,nameof(TUcDutChannelSettings.Opened)))
			{
				IsStatisticsVisibleSet();
			}
		}

		#endregion

		#endregion

		#region ActualDutChannelName

		/// <summary>
		/// Holds the name shown for the channel and returned by ToString.
		/// </summary>
		public static readonly DependencyProperty ActualDutChannelNameProperty = DependencyProperty.Register(
			nameof(ActualDutChannelName),typeof(string),typeof(UcDutChannelView),new PropertyMetadata(null));

		public string ActualDutChannelName
		{
			get
			{
				return (string)GetValue(ActualDutChannelNameProperty);
			}

			set
			{
				SetValue(ActualDutChannelNameProperty,value);
			}
		}

		#endregion

		#region SharedWidthGroup

		public static readonly DependencyProperty SharedWidthGroupProperty = DependencyProperty.Register(
		  nameof(SharedWidthGroup),typeof(string),typeof(UcDutChannelView),new PropertyMetadata(null));

		public string SharedWidthGroup
		{
			get
			{
				return (string)GetValue(SharedWidthGroupProperty);
			}

			set
			{
				SetValue(SharedWidthGroupProperty,value);
			}
		}

		#endregion

		#region Cmds

		public static readonly DependencyProperty CmdsProperty = DependencyProperty.Register(
		  nameof(Cmds),typeof(TCommands),typeof(UcDutChannelView),new PropertyMetadata(null));

		public TCommands Cmds
		{
			get
			{
				return (TCommands)GetValue(CmdsProperty);
			}

			set
			{
				SetValue(CmdsProperty,value);
			}
		}

		#endregion

		/// <summary>
		/// Makes Dispose idempotent; a second call does nothing.
		/// </summary>
		private bool disposed;

		/// <summary>
		/// Static, so the handler is the same delegate for every view and can be removed from an
		/// old channel by any of them. The popup is built on the dispatcher, owned by the main
		/// window. It combines the channel's USB item text with the message of the reported
		/// exception.
		/// </summary>
		private static void SensChannel_OpenError(object sender,TSensChannel.OpenErrorEventArgs e)
		{
			Application.Current.Dispatcher.BeginInvoke(new Action<TSensChannel.OpenErrorEventArgs>((par) =>
			{
				PopupWindow popupWindow = new PopupWindow(Application.Current.MainWindow);
				popupWindow.ShowMessageDialog(InfoKind.Error,string.Format(TextResources.TbErrCommon,
					string.Format(TextResources.ErrUsbNotOpen,(sender as TSensChannel)?.UsbItemLast?.ToString()),par.Reason.Message));
			}),e);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// When disposing is false nothing is released, because only event subscriptions are held.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					// Unsubscribes from the current objects only. Handlers on earlier objects were
					// already removed by the property-changed callbacks.
					TChannelStatistic s = SensChannelTag?.Statistic;
					if (s != null)
					{
						s.PropertyChanged -= Statistic_PropertyChanged;
					}

					PersPars.PropertyChanged -= PersParsPropertyChanged;
					DutChannelSettings.PropertyChanged -= DutChannelSettings_PropertyChanged;
					SensChannel.PropertyChanged -= SensChannel_PropertyChanged;
					SensChannel.OpenError -= SensChannel_OpenError;
				}

				disposed = true;
			}
		}

		private void On_ControlFocus(object sender,RoutedEventArgs e)
		{
			// Keeps the routed focus event unhandled so that ancestors still receive it.
			e.Handled = false;
			// Selektierten Eintrag in ParentSelector-Control aktualisieren (UcDutList).
			PropagateActiveController();

			void PropagateActiveController()
			{
				// Deferred to the dispatcher instead of running inside focus handling. The
				// selector lookup and selection then happen after the focus change is processed.
				Dispatcher.BeginInvoke(() =>
				{
					if (WpfHelper.GetNextVisualParentOfType(this,typeof(Selector)) is Selector s)
					{
						s.SelectedValue = this;
					}
				});
			}
		}

		private void BtnIncompatibleClick(object sender,RoutedEventArgs e)
		{
			// The view passed on is whatever UcDutChannelView the clicked element carries in its
			// Tag, or null if it carries none.
			TVmMain.DispErrWindow(TVmMain.ErrKind.SensorNotCompatible,SensChannel.Sensor?.Compatibility,null,(sender as FrameworkElement)?.Tag as UcDutChannelView,null);
		}

		#endregion
	}
}

/*
 * Supplies the data and actions behind a monitor menu. The constructor loads branding, the version
 * text and the initial menu list. The CMS flag is read from and written to the monitor observer
 * shared through the platform context, and saved to the app settings. BuildMenuItems builds the
 * list of monitors, presets and configured extra items. It can also change the observer's current
 * monitor and EnableSecondaryControls. Action methods call the platform, and some then publish
 * events on the shared EventAggregator so that views subscribed to it can refresh.
 */
namespace WorkstationUI_WPF
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Linq;
	using System.Reflection;
	using System.Runtime.CompilerServices;
	using System.Windows.Forms;
	using System.Windows.Media.Imaging;

	using CalAppPlatform;

	using ClientPlatform;

	using LansaVex;

	using hpdca.ux.Common;
	using hpdca.ux.Events;

	using WorkstationUI_Model;

	using WorkstationUI_WPF.peltavan.Events;
	using WorkstationUI_WPF.peltavan.Models;

	public class TrayWindowVM : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private readonly WorkstationMainContext platform;

		private bool enableSecondaryControls = true;

		private BitmapSource brandImage;

		private string appName;

		private ObservableCollection<MonitorMenuItemInfo> monitorMenuItems;

		private bool secondaryAndCMS_Enabled;

		public TrayWindowVM(WorkstationMainContext platform)
		{
			this.platform = platform;
			// If building the brand image throws, AppName is never read; the error is logged and
			// both properties stay null without failing construction.
			try
			{
				this.BrandImage = new BitmapImage(new Uri(WorkstationFeatures.GetBrandImage("BrandLogo")));
				this.AppName = (string)WorkstationFeatures.NavBrandInfo.Evaluate("string(//Identity/@ApplicationName)");
			}
			catch (Exception e)
			{
				AppLogger.WriteExceptionMessage(e);
			}

			this.CurrentVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			this.ToolTipText = WorkstationFeatures.AppName + " " + this.CurrentVersion;
			// Built after EnableSecondaryControls has its default of true, which BuildMenuItems
			// may overwrite.
			this.MonitorMenuItems = new ObservableCollection<MonitorMenuItemInfo>(this.BuildMenuItems());
		}

		public WorkstationSettings AppSettings
		{
			get
			{
				return WorkstationMainContext.AppSettings;
			}
		}

		public WorkstationMainContext Platform
		{
			get
			{
				return this.platform;
			}
		}

		public IMonitor BuildInMonitor
		{
			get
			{
				// Null when no available monitor reports IsBuiltIn.
				return this.Platform.WSC_BootStrapper.MonitorObserver.AvailableMonitors.FirstOrDefault(i => i.IsBuiltIn);
			}
		}

		public string CurrentVersion { get; private set; }

		public string ToolTipText { get; private set; }

		/// <summary>
		/// Backed by the observer's state rather than a field, so the setter skips the equality
		/// check and always raises both notifications, including the derived
		/// SecondaryAndCMS_Enabled.
		/// </summary>
		public bool IsCMS_Enabled
		{
			get
			{
				return this.Platform.WSC_BootStrapper.MonitorObserver.InitialCMS_State;
			}

			set
			{
				this.Platform.WSC_BootStrapper.MonitorObserver.InitialCMS_State = value;
				this.AppSettings.CMS_Enabled = value;
				this.OnPropertyChanged();
				this.OnPropertyChanged("SecondaryAndCMS_Enabled");
			}
		}

		public bool EnableSecondaryControls
		{
			get
			{
				return this.enableSecondaryControls;
			}

			set
			{
				if (value != this.enableSecondaryControls)
				{
					this.enableSecondaryControls = value;
					this.OnPropertyChanged();
					this.OnPropertyChanged("SecondaryAndCMS_Enabled");
				}
			}
		}

		public bool SecondaryAndCMS_Enabled
		{
			get
			{
				// True only when both flags are true, e.g. secondary controls enabled but CMS off
				// gives false; its change notifications come from the two source setters.
				return this.enableSecondaryControls && this.IsCMS_Enabled;
			}

			set
			{
				if (value != this.secondaryAndCMS_Enabled)
				{
					this.secondaryAndCMS_Enabled = value;
					this.OnPropertyChanged();
				}
			}
		}

		public BitmapSource BrandImage
		{
			get
			{
				return this.brandImage;
			}

			set
			{
				// Reference comparison, so a new image instance always notifies.
				if (value != this.brandImage)
				{
					this.brandImage = value;
					this.OnPropertyChanged();
				}
			}
		}

		public string AppName
		{
			get
			{
				return this.appName;
			}

			set
			{
				if (value != this.appName)
				{
					this.appName = value;
					this.OnPropertyChanged();
				}
			}
		}

		public ObservableCollection<MonitorMenuItemInfo> MonitorMenuItems
		{
			get
			{
				return this.monitorMenuItems;
			}

			set
			{
				// Replacing the whole collection notifies bindings; changing items inside the same
				// instance relies on the collection's own events instead.
				if (value != this.monitorMenuItems)
				{
					this.monitorMenuItems = value;
					this.OnPropertyChanged();
				}
			}
		}

		public void RestoreLuminance()
		{
			this.Platform.RestoreCalibratedLuminance();

			var preset = this.Platform.WSC_BootStrapper.MonitorObserver.CurrentMonitor.CurrentProfile;
			if (preset != null)
			{
				// Falls back to 0 nits below when the profile has no targets or no TargetNits; no
				// event is published when there is no current profile.
				double? profileNits = preset.CurrentProfileTargets?.TargetNits;

				EventAggregator.Instance.Publish(new BrightnessChangedEvent(profileNits ?? 0, preset.ProfileID));
			}
		}

		public void RestorePowerProfile()
		{
			this.Platform.RestorePowerProfile();
		}

		public void RestoreFactoryCal(object context)
		{
			this.Platform.RestoreFactoryCalibration();
			// Profiles are re-read after the reset and converted to presets so subscribers show
			// the restored set.
			var presets = CalibrateWizardWindowAdapter.ToColorPresets(this.Platform.WSC_BootStrapper.MonitorObserver.CurrentMonitor.Profiles);
			EventAggregator.Instance.Publish(new PresetsChangedEvent(presets));
		}

		public void RebootDiscrete()
		{
			this.Platform.RebootDiscrete();
		}

		public void RebootRebuildOEM()
		{
			this.Platform.RebootRebuildOEM();
		}

		public void BackupDB(IWin32Window owner)
		{
			this.Platform.BackupDB(owner);
		}

		public void RestoreDB(IWin32Window owner)
		{
			this.Platform.RestoreDB(owner);
			var presets = CalibrateWizardWindowAdapter.ToColorPresets(this.Platform.WSC_BootStrapper.MonitorObserver.CurrentMonitor.Profiles);
			EventAggregator.Instance.Publish(new PresetsChangedEvent(presets));
		}

		public void UpdateMenuOnAvailableMonitorsChanged()
		{
			// Always a new instance, so the MonitorMenuItems setter raises a change.
			this.MonitorMenuItems = new ObservableCollection<MonitorMenuItemInfo>(this.BuildMenuItems());
		}

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Side effects besides the returned list: it may set the observer's current monitor and
		/// EnableSecondaryControls, and it raises IsCMS_Enabled.
		/// </summary>
		private IEnumerable<MonitorMenuItemInfo> BuildMenuItems()
		{
			var items = new List<MonitorMenuItemInfo>();

			if (WorkstationFeatures.InternalOnly)
			{
				var oemTable = DCD_BIOS_IO.GetOEM_Table();
				// The OEM table is logged here and also picks InternalModel or External in the
				// fallback case below.
				if (oemTable != null)
				{
					AppLogger.WriteDebugMessage(
						UI_IO_DebugDevice.Console,
						string.Format("Testing GPU Setting: {0}", oemTable.CurrentGPU));
					AppLogger.WriteDebugMessage(
						UI_IO_DebugDevice.Console,
						string.Format("IsDedicatedGPU: {0}", WorkstationFeatures.IsDedicatedGPU));
				}

				var internalMonitor = this.Platform.WSC_BootStrapper.MonitorObserver.AvailableMonitors.FirstOrDefault(i => i.IsBuiltIn);
				if (internalMonitor != null && WorkstationFeatures.IsDedicatedGPU)
				{
					// Makes the built-in monitor current and adds one item per stored profile,
					// e.g. three profiles give three preset items.
					this.Platform.WSC_BootStrapper.MonitorObserver.CurrentMonitor = internalMonitor;
					foreach (var preset in internalMonitor.Profiles)
					{
						items.Add(
							new MonitorMenuItemInfo(this, MonitorMenuItemType.InternalPresetInfo)
							{
								Info = internalMonitor,
								PresetInfo = preset
							});
					}

					this.EnableSecondaryControls = true;
				}
				else if (internalMonitor == null && WorkstationFeatures.IsDedicatedGPU)
				{
					// Dedicated GPU but no built-in monitor found: a single placeholder item and
					// secondary controls disabled.
					items.Add(new MonitorMenuItemInfo(this, MonitorMenuItemType.NoInternalMonitor));
					this.EnableSecondaryControls = false;
				}
				else
				{
					// Reached whenever the GPU is not dedicated, whether or not a built-in monitor
					// exists.
					if (oemTable != null)
					{
						items.Add(new MonitorMenuItemInfo(this, MonitorMenuItemType.InternalModel));
					}
					else
					{
						items.Add(new MonitorMenuItemInfo(this, MonitorMenuItemType.External));
					}

					this.EnableSecondaryControls = false;
				}
			}
			else
			{
				foreach (var monitor in this.Platform.WSC_BootStrapper.MonitorObserver.AvailableMonitors)
				{
					// Because Info is set, Name returns the monitor's UniqueName, not the title
					// passed here.
					items.Add(new MonitorMenuItemInfo(this, MonitorMenuItemType.GeneralMonitor, monitor.Name) { Info = monitor });
				}
			}

			// Configured extra items are appended after the monitor items in every branch.
			foreach (var item in WorkstationFeatures.MenuItems)
			{
				items.Add(new MonitorMenuItemInfo(this, item));
			}

			// Raised so bindings read the observer's CMS state again after a rebuild.
			this.OnPropertyChanged("IsCMS_Enabled");
			return items;
		}

		/// <summary>
		/// One menu entry, carrying its kind, a link back to the view model for actions, and an
		/// optional monitor and preset.
		/// </summary>
		public class MonitorMenuItemInfo
		{
			private readonly MonitorMenuItemType itemType;

			private readonly TrayWindowVM viewmodel;

			private readonly string title;

			public MonitorMenuItemInfo(TrayWindowVM viewmodel, MonitorMenuItemType type, string title = null)
			{
				this.itemType = type;
				this.viewmodel = viewmodel;
				this.title = title;
			}

			public MonitorMenuItemType ItemType
			{
				get
				{
					return this.itemType;
				}
			}

			public TrayWindowVM VM
			{
				get
				{
					return this.viewmodel;
				}
			}

			public IMonitor Info { get; set; }

			public IMonitorProfileDBStore PresetInfo { get; set; }

			public string Name
			{
				get
				{
					// Without a monitor, the optional constructor title is used, which is null
					// when none was given.
					if (this.Info == null)
					{
						return this.title;
					}

					return this.Info.UniqueName;
				}
			}

			public override string ToString()
			{
				// An empty or null Name falls back to the enum name, e.g. "NoInternalMonitor".
				if (!string.IsNullOrEmpty(this.Name))
				{
					return this.Name;
				}
				else
				{
					return this.itemType.ToString();
				}
			}
		}
	}
}

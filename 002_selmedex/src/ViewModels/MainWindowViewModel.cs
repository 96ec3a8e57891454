/*
 * Drives the main window: it tracks which of six tabs is selected, gives the selected tab's menu
 * item a highlight brush, and shows a locator indicator when the device model reports a matching
 * selected device. Tab changes arrive from the menu commands, each created lazily with this view
 * model, or as int messages through the mediator's Receive. The DeviceController is shared state:
 * the constructor subscribes to its PropertyChanged so a change of SelectedDevice toggles the
 * indicator, and NoUSBDeviceConnected disconnects that device when it is of an allowed type on
 * USB. SelectTab() must run after SelectedTabIndex changes, because the index setter alone leaves
 * the brushes unchanged.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Selmedex.DataModels;
using Selmedex.Commands;
using System.Collections.ObjectModel;
using Selmedex.ViewModels.Mediator;
using static Selmedex.AccessibleDevice;

namespace Selmedex.ViewModels
{
	/// <summary>
	/// Takes part in the mediator pattern: the base class is built with the IMediator, and Receive
	/// is the entry point for messages sent by other colleagues.
	/// </summary>
	public class MainWindowViewModel : BaseColleague, INotifyPropertyChanged, IColleague
	{
		/// <summary>
		/// The tab indices, in SelectTab's order; other colleagues send them to switch tabs.
		/// </summary>
		public enum eTab { TAB_MANAGE_DEVICE, TAB_RETRIEVE_LOGS, TAB_DATA, TAB_REPORTS, TAB_CONFIGURATION, TAB_CALMASTER }

		/// <summary>
		/// The shared device model; its SelectedDevice drives both the locator indicator and the
		/// USB disconnect check.
		/// </summary>
		private DeviceController dataModel;
		private DataTabViewModel datatabViewModel;

		#region Data properties

		private ObservableCollection<string> helpItems = new ObservableCollection<string>();
		private string selectedHelpItem = string.Empty;

		/// <summary>
		/// Starts collapsed and becomes visible only through PropertyChangedHandler when the
		/// selected device is of type DD or IS.
		/// </summary>
		private Visibility locatorConnectedVisibility = Visibility.Collapsed;
		private bool usbDeviceConnected = false;

		/// <summary>
		/// Index into eTab order, 0 to 5; starts at 0, the manage-device tab, but the brushes stay
		/// null until SelectTab() runs.
		/// </summary>
		private int selectedTabIndex = 0;
		/// <summary>
		/// A null brush means the menu item is not highlighted; SelectTab() gives exactly one of
		/// these six the highlight brush when the index is in range.
		/// </summary>
		private Brush manageDeviceTabMenuItemBackgroundColour = null;
		private Brush retrieveLogsTabMenuItemBackgroundColour = null;
		private Brush dataTabMenuItemBackgroundColour = null;
		private Brush reportsTabMenuItemBackgroundColour = null;
		private Brush configurationTabMenuItemBackgroundColour = null;
		private Brush calMasterTabMenuItemBackgroundColour = null;

		#endregion

		#region Properties
		public ObservableCollection<string> HelpItems
		{
			get { return helpItems; }
			// Replacing the whole collection notifies bindings; changing items inside it relies on
			// the collection's own change events instead.
			set { helpItems = value; OnPropertyChanged("HelpItems"); }
		}

		public string SelectedHelpItem
		{
			get { return selectedHelpItem; }
			set { selectedHelpItem = value; OnPropertyChanged("SelectedHelpItem"); }
		}

		public Visibility LocatorConnectedVisibility
		{
			get { return locatorConnectedVisibility;	}
			set { locatorConnectedVisibility = value; OnPropertyChanged("LocatorConnectedVisibility");	}
		}
		public bool USBDeviceConnected
		{
			get { return usbDeviceConnected; }
			set { usbDeviceConnected = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("USBDeviceConnected")); }
		}
		public int SelectedTabIndex
		{
			get { return selectedTabIndex; }
			// Only stores and notifies the index; callers that want the menu highlight to follow
			// must use SelectTab(int), which also recolours the six items.
			set { selectedTabIndex = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedTabIndex")); }
		}
		public Brush ManageDeviceTabMenuItemBackgroundColour
		{
			get { return manageDeviceTabMenuItemBackgroundColour; }
			set { manageDeviceTabMenuItemBackgroundColour = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ManageDeviceTabMenuItemBackgroundColour")); }
		}
		public Brush RetrieveLogsTabMenuItemBackgroundColour
		{
			get { return retrieveLogsTabMenuItemBackgroundColour; }
			set { retrieveLogsTabMenuItemBackgroundColour = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RetrieveLogsTabMenuItemBackgroundColour")); }
		}
		public Brush DataTabMenuItemBackgroundColour
		{
			get { return dataTabMenuItemBackgroundColour; }
			set { dataTabMenuItemBackgroundColour = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DataTabMenuItemBackgroundColour")); }
		}
		public Brush ReportsTabMenuItemBackgroundColour
		{
			get { return reportsTabMenuItemBackgroundColour; }
			set { reportsTabMenuItemBackgroundColour = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ReportsTabMenuItemBackgroundColour")); }
		}
		public Brush ConfigurationTabMenuItemBackgroundColour
		{
			get { return configurationTabMenuItemBackgroundColour; }
			set { configurationTabMenuItemBackgroundColour = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ConfigurationTabMenuItemBackgroundColour")); }
		}
		public Brush CalMasterTabMenuItemBackgroundColour
		{
			get { return calMasterTabMenuItemBackgroundColour; }
			set { calMasterTabMenuItemBackgroundColour = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CalMasterTabMenuItemBackgroundColour")); }
		}
		

		/// <summary>
		/// Each menu command is created on first read and cached, receiving this view model, so the
		/// binding always gets the same instance.
		/// </summary>
		private MainWindowMenuManageDeviceCommand manageDeviceMenuItemMouseDownCommand;
		public MainWindowMenuManageDeviceCommand ManageDeviceMenuItemMouseDownCommand
		{
			get
			{
				if (manageDeviceMenuItemMouseDownCommand == null)
				{
					manageDeviceMenuItemMouseDownCommand = new MainWindowMenuManageDeviceCommand(this);
				}
				return manageDeviceMenuItemMouseDownCommand;
			}
		}

		private MainWindowMenuRetrieveLogsCommand retrieveLogsMenuItemMouseDownCommand;
		public MainWindowMenuRetrieveLogsCommand RetrieveLogsMenuItemMouseDownCommand
		{
			get
			{
				if (retrieveLogsMenuItemMouseDownCommand == null)
				{
					retrieveLogsMenuItemMouseDownCommand = new MainWindowMenuRetrieveLogsCommand(this);
				}
				return retrieveLogsMenuItemMouseDownCommand;
			}
		}

		private MainWindowMenuDataCommand dataMenuItemMouseDownCommand;
		public MainWindowMenuDataCommand DataMenuItemMouseDownCommand
		{
			get
			{
				if (dataMenuItemMouseDownCommand == null)
				{
					dataMenuItemMouseDownCommand = new MainWindowMenuDataCommand(this);
				}
				return dataMenuItemMouseDownCommand;
			}
		}

		private MainWindowMenuReportsCommand reportsMenuItemMouseDownCommand;
		public MainWindowMenuReportsCommand ReportsMenuItemMouseDownCommand
		{
			get
			{
				if (reportsMenuItemMouseDownCommand == null)
				{
					reportsMenuItemMouseDownCommand = new MainWindowMenuReportsCommand(this);
				}
				return reportsMenuItemMouseDownCommand;
			}
		}

		private MainWindowMenuConfigurationCommand configurationMenuItemMouseDownCommand;
		public MainWindowMenuConfigurationCommand ConfigurationMenuItemMouseDownCommand
		{
			get
			{
				if (configurationMenuItemMouseDownCommand == null)
				{
					configurationMenuItemMouseDownCommand = new MainWindowMenuConfigurationCommand(this);
				}
				return configurationMenuItemMouseDownCommand;
			}
		}

		private MainWindowMenuCalMasterCommand calMasterMenuItemMouseDownCommand;
		public MainWindowMenuCalMasterCommand CalMasterMenuItemMouseDownCommand
		{
			get
			{
				if (calMasterMenuItemMouseDownCommand == null)
				{
					calMasterMenuItemMouseDownCommand = new MainWindowMenuCalMasterCommand(this);
				}
				return calMasterMenuItemMouseDownCommand;
			}
		}


		/// <summary>
		/// Created lazily like the menu commands and given this view model.
		/// </summary>
		private MainWindowHomeCommand homeButtonCommand;
		public MainWindowHomeCommand HomeButtonCommand
		{
			get
			{
				if (homeButtonCommand == null)
				{
					homeButtonCommand = new MainWindowHomeCommand(this);
				}
				return homeButtonCommand;
			}
		}

		#endregion

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Subscribes to the device model at construction so later SelectedDevice changes reach
		/// PropertyChangedHandler; the indicator is not recomputed for a device selected before
		/// this point.
		/// </summary>
		public MainWindowViewModel(DeviceController model, DataTabViewModel datatabViewModel, IMediator mediator) : base(mediator)
		{
			dataModel = model;
			dataModel.PropertyChanged += new PropertyChangedEventHandler(PropertyChangedHandler);
			this.datatabViewModel = datatabViewModel;
		}

		/// <summary>
		/// Raises PropertyChanged for the given name; the other setters call
		/// PropertyChanged?.Invoke directly, which has the same effect.
		/// </summary>
		public void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public void NewUSBDeviceConnected()
		{
		}

		/// <summary>
		/// Disconnects only when a device is selected, its type is DD or DA, and its connection is
		/// USB; any other type or connection type is left connected, and with no selection nothing
		/// happens.
		/// </summary>
		public void NoUSBDeviceConnected()
		{
			if (dataModel.SelectedDevice != null && (dataModel.SelectedDevice.DevType == DeviceType.DD || dataModel.SelectedDevice.DevType == DeviceType.DA) && dataModel.SelectedDevice.ConnType == ConnectionType.USB)
			{
				dataModel.DisconnectDevice();
			}
		}

		/// <summary>
		/// Entry point used by Receive and callers with an index: stores it, then recomputes the
		/// highlights so the index and the brushes stay in step.
		/// </summary>
		public void SelectTab(int index)
		{
			this.SelectedTabIndex = index;
			SelectTab();
		}

		/// <summary>
		/// Compares the current index with each eTab value in turn; for example, index 2 equals
		/// TAB_DATA, so only DataTabMenuItemBackgroundColour gets MenuHighlightBrush and the other
		/// five become null. An index outside 0 to 5 leaves all six null.
		/// </summary>
		public void SelectTab()
		{
			this.ManageDeviceTabMenuItemBackgroundColour    = (this.SelectedTabIndex == (int)eTab.TAB_MANAGE_DEVICE) ? SystemColors.MenuHighlightBrush : null;
			this.RetrieveLogsTabMenuItemBackgroundColour    = (this.SelectedTabIndex == (int)eTab.TAB_RETRIEVE_LOGS) ? SystemColors.MenuHighlightBrush : null;
			this.DataTabMenuItemBackgroundColour            = (this.SelectedTabIndex == (int)eTab.TAB_DATA) ? SystemColors.MenuHighlightBrush : null;
			this.ReportsTabMenuItemBackgroundColour         = (this.SelectedTabIndex == (int)eTab.TAB_REPORTS) ? SystemColors.MenuHighlightBrush : null;
			this.ConfigurationTabMenuItemBackgroundColour   = (this.SelectedTabIndex == (int)eTab.TAB_CONFIGURATION) ? SystemColors.MenuHighlightBrush : null;
			this.CalMasterTabMenuItemBackgroundColour       = (this.SelectedTabIndex == (int)eTab.TAB_CALMASTER) ? SystemColors.MenuHighlightBrush : null;
		}

		/// <summary>
		/// Only a boxed int is acted on and any other message is ignored; a boxed eTab value fails
		/// the is int test, so senders must cast the enum to int first.
		/// </summary>
		public void Receive(object msg)
		{

			if (msg is int)
			{
				int selectedIndex = (int)msg;
				this.SelectTab(selectedIndex);
			}
		}

		/// <summary>
		/// Reacts only to the SelectedDevice notification; the indicator shows for types DD and IS,
		/// a different pair from the DD and DA check in NoUSBDeviceConnected.
		/// </summary>
		private void PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "SelectedDevice":
				{
					if (dataModel.SelectedDevice != null && (dataModel.SelectedDevice.DevType == DeviceType.DD || dataModel.SelectedDevice.DevType == DeviceType.IS))
					{
						this.LocatorConnectedVisibility = Visibility.Visible;
					}
					else
					{
						this.LocatorConnectedVisibility = Visibility.Collapsed;
					}
				}
				break;
			}

		}
	}
}

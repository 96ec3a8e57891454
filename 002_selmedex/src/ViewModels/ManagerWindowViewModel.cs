/*
 * Backs the window that uploads stored logs to a remote web service. The user logs in through
 * LoginToDxManager, which on success fills the employee list and enables uploading. AddLogs
 * records the rows selected in the UI, and UploadToManager copies them and processes each on a
 * background task: it builds a CSV text for the activity, encodes it and sends it for the chosen
 * employee, updating a percentage as it goes. Any exception ends the batch and shows a message
 * box, and the wait cursor and upload button are restored afterwards. ResetToInitialState returns
 * the login state and employee choice to their starting values.
 */
using Selmedex.Commands;
using Selmedex.DataModels;
using selmedex.DXManagerShield;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Selmedex.ViewModels
{
    public class ManagerWindowViewModel : INotifyPropertyChanged
    {
		/// <summary>
		/// A single service client for the window's lifetime; its CookieContainer stores cookies
		/// set by Authenticate so they go with later calls such as GetEmployees and
		/// ImportSafetyLog.
		/// </summary>
		private readonly DxApi webApi;
		private LocalisationViewModel localisationVM;

		private DeviceController dataModel;
		/// <summary>
		/// Shared by two sources: BrowseForFiles sets it to the number of chosen files and AddLogs
		/// to the number of selected rows, so it shows whichever ran last.
		/// </summary>
		private int fileCount = 0;
		private ManagerWindowBrowseCommand browseButtonCommand;
		private ManagerWindowLoginCommand loginButtonCommand;
		private ManagerWindowUploadCommand uploadButtonCommand;
		/// <summary>
		/// The UI's selection list as passed in, not a copy; UploadToManager copies it before
		/// starting work.
		/// </summary>
		private IList selectedLogsFromUI;

		private List<string> fileNames = new List<string>();

		#region Data
		private Visibility successfulLoginVisibility = Visibility.Collapsed;
		private string userName = string.Empty;
		private ObservableCollection<Employee> employees;
		private Employee selectedEmployee;
		private bool uploadButtonEnabled = false;
		/// <summary>
		/// Upload progress in percent, 0 to 100; it goes back to 0 only after a fully successful
		/// batch.
		/// </summary>
		private int downloadProgress = 0;
		#endregion

		#region Properties
		public int FileCount
		{
			get { return fileCount; }
			set { fileCount = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileCount")); }
		}
		public ManagerWindowBrowseCommand BrowseButtonCommand
		{
			get
			{
				if (browseButtonCommand == null)
				{
					browseButtonCommand = new ManagerWindowBrowseCommand(this);
				}
				return browseButtonCommand;
			}
		}
		public ManagerWindowLoginCommand LoginButtonCommand
		{
			get
			{
				if (loginButtonCommand == null)
				{
					loginButtonCommand = new ManagerWindowLoginCommand(this);
				}
				return loginButtonCommand;
			}
		}
		public ManagerWindowUploadCommand UploadButtonCommand
		{
			get
			{
				if (uploadButtonCommand == null)
				{
					uploadButtonCommand = new ManagerWindowUploadCommand(this);
				}
				return uploadButtonCommand;
			}
		}
		public Visibility SuccessfulLoginVisibility
		{
			get { return successfulLoginVisibility; }
			set { successfulLoginVisibility = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SuccessfulLoginVisibility")); }
		}
		public string UserName
		{
			get { return userName; }
			set { userName = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UserName")); }
		}
		public ObservableCollection<Employee> Employees
		{
			get { return employees; }
			set { employees = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Employees")); }
		}
		public Employee SelectedEmployee
		{
			get { return selectedEmployee; }
			set { selectedEmployee = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedEmployee")); }
		}
		public bool UploadButtonEnabled
		{
			get { return uploadButtonEnabled; }
			set { uploadButtonEnabled = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UploadButtonEnabled")); }
		}
		public int DownloadProgress
		{
			get { return downloadProgress; }
			set { downloadProgress = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DownloadProgress")); }
		}
		#endregion

		public event PropertyChangedEventHandler PropertyChanged;

		public ManagerWindowViewModel(DeviceController model, LocalisationViewModel lvm)
		{
			dataModel = model;
			localisationVM = lvm;
			// Creating the client with its own cookie container keeps this window's session
			// separate from any other client instance.
			webApi = new DxApi() { CookieContainer = new CookieContainer(),Url = "https://dxmanager.example/ModuleDxManager/DxApi.asmx" };
			employees = new ObservableCollection<Employee>();
    }

		/// <summary>
		/// Replaces fileNames and FileCount only when the dialog returns true; if it is cancelled,
		/// the previous selection and count stay.
		/// </summary>
		internal void BrowseForFiles()
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Multiselect = true;
			if (ofd.ShowDialog() == true)
			{
				fileNames = new List<string>(ofd.FileNames);
				FileCount = fileNames.Count;
			}
		}
		/// <summary>
		/// Success shows a message, loads the employees and enables upload; a false result or any
		/// exception, including one thrown while loading employees after the success message,
		/// collapses the logged-in panel and disables upload.
		/// </summary>
		internal void LoginToDxManager(string password)
		{
			try
			{
				bool isLoggedOn = webApi.Authenticate(UserName, password);
				if (isLoggedOn)
				{
					MessageBox.Show(localisationVM.LoginSuccessful);

					ApiEmployee[] emps = webApi.GetEmployees();
					List<Employee> employList = new List<Employee>();

					// Each service record is wrapped in an Employee, then the whole collection is
					// replaced once so the binding refreshes a single time.
					foreach (ApiEmployee emp in emps)
					{
						employList.Add(new Employee(emp));
					}
					Employees = new ObservableCollection<Employee>(employList);
					SuccessfulLoginVisibility = Visibility.Visible;
					UploadButtonEnabled = true;
				}
				else
				{
					MessageBox.Show(localisationVM.LoginFailed);
					SuccessfulLoginVisibility = Visibility.Collapsed;
					UploadButtonEnabled = false;
				}
			}
			catch (Exception)
			{
				MessageBox.Show(localisationVM.LoginFailed);
				SuccessfulLoginVisibility = Visibility.Collapsed;
				UploadButtonEnabled = false;
			}
		}
		/// <summary>
		/// Only stores the reference and updates the count; nothing is uploaded until
		/// UploadToManager runs.
		/// </summary>
		internal void AddLogs(IList selectedItems)
		{
			selectedLogsFromUI = selectedItems;
			FileCount = selectedLogsFromUI.Count;
		}
		/// <summary>
		/// Disables the button first so a second click cannot start a second batch; without a
		/// selected employee it re-enables and returns before any work starts.
		/// </summary>
		internal void UploadToManager()
		{
			UploadButtonEnabled = false;
			if (SelectedEmployee == null)
			{
				MessageBox.Show("Please select an employee.");
				UploadButtonEnabled = true;
				return;
			}

			// Copying the selection fixes the batch, so later changes to the UI selection do not
			// affect it. With no AddLogs call the copy is null, logsToUpload.Count then throws,
			// and the catch shows the error text.
			ArrayList logsToUpload = selectedLogsFromUI != null ? new ArrayList(selectedLogsFromUI) : null;
			Task uploadTask = Task.Run(() =>
			{
				try
				{
					// The task runs on a thread-pool thread, so the cursor change is sent to the
					// UI thread through the dispatcher.
					Application.Current.Dispatcher.Invoke(new Action(() =>
					{
						Mouse.OverrideCursor = Cursors.Wait;
					}));
					int totalNumberOfFiles = logsToUpload.Count;
					for (int i = 0; i < logsToUpload.Count; i++)
					{
						// Items that are not LogTableEntry become null here, and reading
						// ActivityID then throws, which ends the batch through the catch.
						LogTableEntry selectedLog = logsToUpload[i] as LogTableEntry;

						long activityID = selectedLog.ActivityID;
						string model = DataInterface.GetModelName(activityID);
						string activityFilename = $"{DataInterface.GetActivityName(activityID)}.csv";

						byte[] fileBytes = new byte[1];
						string fileContent = string.Empty;


						ApiStatusHandler importResponse;
						// A model name containing "DD" takes the I2 CSV path, where session and
						// entries are read from the database and then formatted; every other model
						// gets its content text directly from CreateIseriesFileContentFromDb.
						if (model.Contains("DD"))
						{
							CalbeRel.Locators.I2.Csv.SessionID session = new CalbeRel.Locators.I2.Csv.SessionID();
							List<CalbeRel.Locators.I2.Csv.LogEntry> logEntries = new List<CalbeRel.Locators.I2.Csv.LogEntry>();
							DataInterface.CreateDDFileFromDb(selectedLog.ActivityID, ref session, ref logEntries);
							fileContent = CreateManagerUploadString(session, logEntries);
						}
						else
						{
							string dummy = string.Empty;
							DataInterface.CreateIseriesFileContentFromDb(selectedLog.ActivityID, ref fileContent, ref dummy);
						}
						
						// ASCII encoding replaces any character outside 0 to 127 with '?', so
						// non-ASCII text in the log content reaches the service altered.
						fileBytes = Encoding.ASCII.GetBytes(fileContent);
						// A rejected import stops the batch through the catch below, which shows
						// the service's status code.
						importResponse = webApi.ImportSafetyLog(activityFilename, fileBytes, SelectedEmployee.ObjectID);
						if (importResponse.StatusLevel == ApiStatusLevel.Error)
						{
							throw new Exception(activityFilename + ": " + importResponse.StatusCode);
						}

						// Integer percentage after each file: with 3 files it becomes 33, 66 and
						// then 100, because (i+1)*100 is divided with truncation.
						DownloadProgress = (i+1)*100/totalNumberOfFiles;
					}
					MessageBox.Show("Log upload completed.");
					// Reached only when every file was imported; after an error the last
					// percentage stays shown.
					DownloadProgress = 0;
				}
				catch (Exception ex)
				{
					// Builds one message from the exception text and its inner exception, writing
					// "null" for either when missing.
					string errorMessage = "Error in UploadToManager()" + Environment.NewLine;
					string message = ex.Message != null ? ex.Message : "null";
					string innerException = ex.InnerException != null ? ex.InnerException.ToString() : "null";
					errorMessage += "Message:" + Environment.NewLine + message + "InnerException:" + Environment.NewLine + innerException;
					MessageBox.Show(errorMessage);
				}
				// Runs after both the success and the error path, so the wait cursor is always
				// cleared and the button re-enabled once the task finishes.
				Application.Current.Dispatcher.Invoke(new Action(() =>
				{
					Mouse.OverrideCursor = null;
				}));
				UploadButtonEnabled = true;
			});

		}
		/// <summary>
		/// Clears the login state and employee choice but keeps the loaded employee list, the
		/// selected logs and FileCount.
		/// </summary>
		internal void ResetToInitialState()
		{
			SelectedEmployee = null;
			UploadButtonEnabled = false;
			UserName = string.Empty;
			SuccessfulLoginVisibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Turns the session header and entries read for a DD activity into the CSV text that is
		/// uploaded; a new CsvManager is created for each call.
		/// </summary>
		private string CreateManagerUploadString(CalbeRel.Locators.I2.Csv.SessionID session,
																						List<CalbeRel.Locators.I2.Csv.LogEntry> logEntries)
		{
			CalbeRel.Locators.I2.Csv.CsvManager csvManager = new CalbeRel.Locators.I2.Csv.CsvManager();
			return csvManager.CreateCsvString(session, logEntries);
		}

	}
}

/*
 * Drives a calibration-verification tab that logs a user in to a remote service, shows their
 * credit balance and runs a verification on the connected device. The constructor subscribes to
 * the DeviceController's PropertyChanged and builds fresh result tables, and each run resets them
 * again, opens a window bound to this object and asks the model to start. When the model raises
 * "CalVerificationResults", the results go through the UI dispatcher to SetResultsProgress. It
 * turns pass flags into four percentage rows, which become PASS or FAIL once the last phase is
 * named "Done". Login, registration and forgotten-details flows each open a modal window or call
 * an async request object.
 */
using Selmedex.CalMaster;
using Selmedex.CalMaster.ViewModel;
using Selmedex.Commands;
using Selmedex.DataModels;
using Selmedex.Enumerations;
using CalbeRel.Locators.I2;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net;
using System.Windows;

namespace Selmedex.ViewModels
{
    public class CalMasterTabViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Source of verification results and owner of the shared results object that
        /// InitialiseCalVerificationResults replaces; its change events feed
        /// PropertyChangedHandler.
        /// </summary>
        private DeviceController dataModel;

        private CalMasterTabLoginCommand loginButtonCommand;
        private CalMasterTabRunCalVerificationCommand runCalVerificationButtonCommand;
        private CalMasterTabRegisterCommand registerButtonCommand;
        private CalMasterTabForgotDetailsCommand forgotDetailsButtonCommand;

        /// <summary>
        /// Four rows whose indices 0 to 3 match the Test1 to Test4 dictionaries below;
        /// SetResultsProgress writes them by index, so the order built in
        /// InitialiseCalVerificationResults must stay.
        /// </summary>
        private ObservableCollection<CalibrationVerificationTableEntry> calibrationVerificationTable;
        /// <summary>
        /// Each dictionary maps a test name to whether it passed in the current run: Test1 holds
        /// peripherals, Test2 the RTC check, and Test3 and Test4 the same phase names at 8kHz and
        /// 33kHz, which is why those two are kept in separate dictionaries.
        /// </summary>
        private Dictionary<string, bool> calibrationVerificationTest1Results;
        private Dictionary<string, bool> calibrationVerificationTest2Results;
        private Dictionary<string, bool> calibrationVerificationTest3Results;
        private Dictionary<string, bool> calibrationVerificationTest4Results;

        private string userName = string.Empty;
        private string emailAddress = string.Empty;
        private Visibility verificationVisibility = Visibility.Collapsed;
        private int numberOfCredits = 0;

        public CalMasterTabViewModel(DeviceController model)
        {
            dataModel = model;
            // The handler sees every property change of the model but acts only on
            // "CalVerificationResults".
            dataModel.PropertyChanged += new PropertyChangedEventHandler(PropertyChangedHandler);

            // dataModel is assigned first because InitialiseCalVerificationResults writes a new
            // results object through dataModel.I2DataModel.
            InitialiseCalVerificationResults();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each command is created on first read and then cached, so every binding to this property
        /// shares one instance holding a reference back to this view model.
        /// </summary>
        public CalMasterTabLoginCommand LoginButtonCommand
        {
            get
            {
                if (loginButtonCommand == null)
                {
                    loginButtonCommand = new CalMasterTabLoginCommand(this);
                }

                return loginButtonCommand;
            }
        }

        public CalMasterTabRunCalVerificationCommand RunCalVerificationButtonCommand
        {
            get
            {
                if (runCalVerificationButtonCommand == null)
                {
                    runCalVerificationButtonCommand = new CalMasterTabRunCalVerificationCommand(this);
                }

                return runCalVerificationButtonCommand;
            }
        }

        public CalMasterTabRegisterCommand RegisterButtonCommand
        {
            get
            {
                if (registerButtonCommand == null)
                {
                    registerButtonCommand = new CalMasterTabRegisterCommand(this);
                }

                return registerButtonCommand;
            }
        }

        public CalMasterTabForgotDetailsCommand ForgotDetailsButtonCommand
        {
            get
            {
                if (forgotDetailsButtonCommand == null)
                {
                    forgotDetailsButtonCommand = new CalMasterTabForgotDetailsCommand(this);
                }

                return forgotDetailsButtonCommand;
            }
        }

        public ObservableCollection<CalibrationVerificationTableEntry> CalibrationVerificationTable
        {
            get { return calibrationVerificationTable; }
            set
            {
                calibrationVerificationTable = value;
                // Raised even when a collection is assigned again, so a bound view picks up the
                // new rows after each reset.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CalibrationVerificationTable"));
            }
        }

        public string UserName
        {
            get { return userName; }
            set
            {
                userName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UserName"));
            }
        }

        public Visibility VerificationVisibility
        {
            get { return verificationVisibility; }
            set
            {
                verificationVisibility = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("VerificationVisibility"));
            }
        }

        public string EmailAddress
        {
            get { return emailAddress; }
            set
            {
                emailAddress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EmailAddress"));
            }
        }

        public Action CloseAction { get; set; }

        public int NumberOfCredits
        {
            get { return numberOfCredits; }
            set
            {
                numberOfCredits = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NumberOfCredits"));
            }
        }

        public void RunCalibrationVerification()
        {
            // Reinitialise the verification results before running another run.
            InitialiseCalVerificationResults();

            // The window takes this object as DataContext and binds to the table just reset; Show
            // is non-modal, so this method goes on to start the model while the window stays open.
            CalibrationVerificationWindow cvw = new CalibrationVerificationWindow();
            cvw.DataContext = this;
            cvw.Show();

            // Results are picked up through the model's "CalVerificationResults" change, handled
            // in PropertyChangedHandler.
            dataModel.RunCalibrationVerification();
        }

        public virtual void ShowLoginWindow()
        {
            // The window gets this view model through its constructor while its DataContext is a
            // separate LoginWindowViewModel; ShowDialog blocks until the window closes.
            LoginWindow window = new LoginWindow(this);
            window.DataContext = new LoginWindowViewModel();
            window.ShowDialog();
        }

        public virtual async void Login(string password)
        {
            // As an async void method it returns to its caller at the first await, and the caller
            // cannot await its completion.
            DXShieldCalMasterUserValidator validator = new DXShieldCalMasterUserValidator();
            await validator.RunAsync(UserName, password);

            // Only an HTTP 200 response counts as success; a null response or any other status
            // code is treated as a failed login and collapses the verification controls again.
            if (validator.ResponseMessage != null && validator.ResponseMessage.StatusCode == HttpStatusCode.OK)
            {
                MessageBox.Show("Login Successful");

                // VerificationVisibility is set through the application dispatcher so its change
                // notification is raised on the UI thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    VerificationVisibility = Visibility.Visible;
                });
            }
            else
            {
                MessageBox.Show("Login failed - Please try again.");

                Application.Current.Dispatcher.Invoke(() =>
                {
                    VerificationVisibility = Visibility.Collapsed;
                });
            }

            // The balance request runs after either branch with the same UserName, and its result
            // is written to NumberOfCredits whether or not the login succeeded.
            DXShieldCalMasterGetCreditBalance balanceGetter = new DXShieldCalMasterGetCreditBalance();
            await balanceGetter.RunAsync(UserName);
            NumberOfCredits = balanceGetter.NumberOfCredits;
        }

        public virtual void ShowRegistrationWindow()
        {
            // One view model instance is both passed to the window's constructor and set as its
            // DataContext.
            RegistrationWindowViewModel viewModel = new RegistrationWindowViewModel();

            RegistrationWindow window = new RegistrationWindow(viewModel);
            window.DataContext = viewModel;
            window.ShowDialog();
        }

        public async void ShowForgotDetailsWindow()
        {
            ForgotDetailsWindowViewModel model = new ForgotDetailsWindowViewModel();

            ForgotDetailsWindow window = new ForgotDetailsWindow(model);
            window.DataContext = model;
            window.ShowDialog();

            // Continue is read only after ShowDialog returns, and the request uses the address
            // typed into the dialog's own view model, not this object's EmailAddress.
            if (window.Continue)
            {
                DXShieldCalMasterForgotDetails forgotDetailsRequest = new DXShieldCalMasterForgotDetails();
                await forgotDetailsRequest.RunAsync(model.EmailAddress);

                // Same rule as Login: only a non-null 200 OK response counts as the details being
                // found.
                if (forgotDetailsRequest.ResponseMessage != null && forgotDetailsRequest.ResponseMessage.StatusCode == HttpStatusCode.OK)
                {
                    MessageBox.Show("A link has been sent to your email address." + Environment.NewLine +
                                    "Please click on this link to change your password.");
                }
                else
                {
                    MessageBox.Show("Could not find your details - Please try again.");
                }
            }
        }

        public void InvokeActionOnCurrentDispatcherThread(Action<CalibrationVerificationResults> action, CalibrationVerificationResults c)
        {
            // Application.Current is null when no WPF Application object exists, and then the
            // action runs directly on the calling thread; Dispatcher.Invoke is synchronous, so in
            // both cases the action has finished when this method returns.
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    action.Invoke(c);
                });
            }
            else
            {
                action.Invoke(c);
            }
        }

        private void AddCalibrationVerificationResultsToTables(CalibrationVerificationResults verificationResults)
        {
            SetResultsProgress(verificationResults);
        }

        private void PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CalVerificationResults":
                    // The results are read from the model when the event is handled; the event
                    // arguments carry only the property name.
                    CalibrationVerificationResults cvr = dataModel.I2DataModel.CalibrationVerificationResults;

                    InvokeActionOnCurrentDispatcherThread(new Action<CalibrationVerificationResults>(AddCalibrationVerificationResultsToTables), cvr);
                    break;
            }
        }

        /// <summary>
        /// Counts restart from zero on every call and come only from the results object passed in,
        /// not from flags set in the dictionaries by earlier calls.
        /// </summary>
        private void SetResultsProgress(CalibrationVerificationResults verificationResults)
        {
            // Calculate the progress of each test group

            int peripheralPassCount = 0;
            int rtcPassCount = 0;

            int phase8kHzPassCount = 0;
            int phase33kHzPassCount = 0;

            foreach (string key in verificationResults.Peripherals.Keys)
            {
                // Names not listed in Test1 are ignored; string comparison is exact and
                // case-sensitive, so a peripheral passes only on "pass" in lower case, while
                // phases below need "Pass".
                if (calibrationVerificationTest1Results.ContainsKey(key))
                {
                    if (verificationResults.Peripherals[key] == "pass")
                    {
                        calibrationVerificationTest1Results[key] = true;
                        peripheralPassCount++;
                    }
                }
            }

            // This loop reads the same Peripherals collection and matches only the "RTC" key held
            // in Test2.
            foreach (string key in verificationResults.Peripherals.Keys)
            {
                if (calibrationVerificationTest2Results.ContainsKey(key))
                {
                    if (verificationResults.Peripherals[key] == "pass")
                    {
                        calibrationVerificationTest2Results[key] = true;
                        rtcPassCount++;
                    }
                }
            }

            // Phases are split by their Reading.Frequency string; a phase whose frequency is
            // neither "8kHz" nor "33kHz", or whose name is not listed, is skipped.
            foreach (CalibrationVerificationPhase verPhase in verificationResults.Phases)
            {
                if (verPhase.Reading.Frequency == "8kHz")
                {
                    if (calibrationVerificationTest3Results.ContainsKey(verPhase.Name))
                    {
                        if (verPhase.Reading.Outcome == "Pass")
                        {
                            calibrationVerificationTest3Results[verPhase.Name] = true;
                            phase8kHzPassCount++;
                        }
                    }
                }
                else if (verPhase.Reading.Frequency == "33kHz")
                {
                    if (calibrationVerificationTest4Results.ContainsKey(verPhase.Name))
                    {
                        if (verPhase.Reading.Outcome == "Pass")
                        {
                            calibrationVerificationTest4Results[verPhase.Name] = true;
                            phase33kHzPassCount++;
                        }
                    }
                }
            }

            // Integer division truncates: 6 of 8 peripherals gives 600 / 8 = 75, 3 of 4 phases
            // gives 300 / 4 = 75, and only a full set reaches 100. The divisors are the dictionary
            // sizes 8, 1, 4 and 4, so none is zero.
            CalibrationVerificationTable[0].ProgressPercentage = (peripheralPassCount * 100) / calibrationVerificationTest1Results.Count;
            CalibrationVerificationTable[1].ProgressPercentage = (rtcPassCount * 100) / calibrationVerificationTest2Results.Count;
            CalibrationVerificationTable[2].ProgressPercentage = (phase8kHzPassCount * 100) / calibrationVerificationTest3Results.Count;
            CalibrationVerificationTable[3].ProgressPercentage = (phase33kHzPassCount * 100) / calibrationVerificationTest4Results.Count;

            // The rows are changed in place without replacing the collection, so the table
            // property's change is raised explicitly here.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CalibrationVerificationTable"));


            // Outcomes are set only once the last phase in the list is named "Done"; until then
            // every row keeps its Outcome, which is NONE after a reset. A peripheral row at 75
            // when "Done" arrives becomes FAIL.
            if (verificationResults.Phases.Count > 0 && verificationResults.Phases[verificationResults.Phases.Count - 1].Name == "Done")
            {
                foreach (CalibrationVerificationTableEntry cvte in CalibrationVerificationTable)
                {
                    if (cvte.ProgressPercentage == 100)
                    {
                        cvte.Outcome = CalibrationVerificationOutcome.PASS;
                    }
                    else
                    {
                        cvte.Outcome = CalibrationVerificationOutcome.FAIL;
                    }
                }
            }
        }

        /// <summary>
        /// Builds new dictionaries and a new table instead of clearing the old ones, and replaces
        /// the model's shared results object, so a new run starts from all-false flags and an empty
        /// results object.
        /// </summary>
        private void InitialiseCalVerificationResults()
        {
            // All peripheral test results initialised to false
            calibrationVerificationTest1Results = new Dictionary<string, bool>()
            {
                { "Speaker", false },
                { "Mems", false },
                { "Sdram", false },
                { "Battery", false },
                { "Eeprom", false },
                { "FileSys", false },
                { "Bluetooth", false },
                { "GPS", false }
            };

            // Additionally testing peripherals initialised to false
            calibrationVerificationTest2Results = new Dictionary<string, bool>()
            {
                { "RTC", false }
            };

            // 8kHz microphone test results initialised to false
            calibrationVerificationTest3Results = new Dictionary<string, bool>()
            {
                { "Noise", false },
                { "Null", false },
                { "BotTx", false },
                { "TopTx", false },
            };

            // 33kHz microphone test results initialised to false
            calibrationVerificationTest4Results = new Dictionary<string, bool>()
            {
                { "Noise", false },
                { "Null", false },
                { "BotTx", false },
                { "TopTx", false },
            };

            // Add the tests to the table
            CalibrationVerificationTable = new ObservableCollection<CalibrationVerificationTableEntry>()
            {
                new CalibrationVerificationTableEntry(1, 0, CalibrationVerificationOutcome.NONE),
                new CalibrationVerificationTableEntry(2, 0, CalibrationVerificationOutcome.NONE),
                new CalibrationVerificationTableEntry(3, 0, CalibrationVerificationOutcome.NONE),
                new CalibrationVerificationTableEntry(4, 0, CalibrationVerificationOutcome.NONE)
            };

            // Reset the results object
            dataModel.I2DataModel.CalibrationVerificationResults = new CalibrationVerificationResults();
        }
    }
}

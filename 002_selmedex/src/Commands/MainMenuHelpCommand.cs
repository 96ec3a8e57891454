/*
 * Help menu command that acts on the menu item name passed as its parameter. The about item builds
 * and shows an about dialogue. The dialogue lists the entry assembly's version and the versions of
 * several DLLs, each read from the working directory. The user guide item opens a PDF, and any
 * other name is looked up in the view model's help file dictionary.
 */
using Selmedex.ViewModels;
using System;
using System.Reflection;
using System.Diagnostics;

namespace Selmedex.Commands
{
    class MainMenuHelpCommand : RelayCommand<LocalisationViewModel>
    {
        public MainMenuHelpCommand(LocalisationViewModel model) : base(model)
        { }

        /// <summary>
        /// The parameter is the menu item name; a manual's name opens its PDF from
        /// HelpFileDictionary, and unknown names are ignored. UserGuide.pdf is resolved against
        /// the working directory.
        /// </summary>
        public override void Execute(object parameter)
        {
            string buttonName = (string)parameter;

            // About and user guide are matched before the dictionary lookup, so dictionary entries
            // with those two keys are never opened.
            if (buttonName == "menuitemAbout")
            {
                ShowAboutBox();
            }
            else if (buttonName == "menuitemUserGuide")
            {
                // Process.Start with a document path opens the file in the program associated with
                // its type.
                Process.Start("UserGuide.pdf");
            }
            else if (Model.HelpFileDictionary.ContainsKey(buttonName))
            {
                Process.Start(Model.HelpFileDictionary[buttonName]);
            }
        }

        private void ShowAboutBox()
        {
            string libVersionText = string.Empty;

            //Get version number of the executable
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetEntryAssembly();
            System.Reflection.AssemblyName assemblyName = assembly.GetName();
            Version exeVersion = assemblyName.Version;

            // Each line reads label, colon, version and newline. A DLL whose version can't be read
            // leaves the text after the label empty.
            libVersionText += "DX Office Version: " + exeVersion.ToString() + "\n";
            libVersionText += "LocatorComms Version: " + GetLibraryVersion(@".\LocatorComms.dll") + "\n";
            libVersionText += "Locators Version: " + GetLibraryVersion(@".\Locators.dll") + "\n";
            libVersionText += "LocatorsI2 Version: " + GetLibraryVersion(@".\LocatorsI2.dll") + "\n";
            libVersionText += "LocatorUtils Version: " + GetLibraryVersion(@".\LocatorUtils.dll") + "\n";
            libVersionText += "Newtonsoft.Json Version: " + GetLibraryVersion(@".\Newtonsoft.Json.dll") + "\n";
            libVersionText += "System.Data.SQLite Version: " + GetLibraryVersion(@".\System.Data.SQLite.dll") + "\n";
            libVersionText += "WCL Version: " + GetLibraryVersion(@".\wcl.dll") + "\n";
            libVersionText += "WebComms Version: " + GetLibraryVersion(@".\WebComms.dll") + "\n";

            AboutDialogue about = new AboutDialogue();
            about.txtVersionDetails.Text = libVersionText;
            about.lblCopyright.Content = "DX Office" +
                                          "\nVersion " +
                                exeVersion.ToString() +
                                "\nCopyright © 2016";
            // Show opens the about dialogue without blocking, so the menu stays usable while the
            // dialogue is open.
            about.Show();
        }

        private string GetLibraryVersion(string libName)
        {
            string libVersionText = string.Empty;
            try
            {
                // Reflection-only loading reads the assembly metadata, including its version,
                // without running the library's code. A missing or unloadable file throws here.
                System.Reflection.Assembly libraryAssembly = System.Reflection.Assembly.ReflectionOnlyLoadFrom(libName);
                System.Reflection.AssemblyName libraryAssemblyName = libraryAssembly.GetName();
                Version libraryVersion = libraryAssemblyName.Version;
                libVersionText = libraryVersion.ToString();
            }
            catch (Exception ex)
            {
                // The failure is logged, and the empty string set before the try is what gets
                // returned.
                ErrorLogger.Log("getLibraryVersion", ErrorLogger.LogType.Exception, ex.Message);
            }
            return libVersionText;
        }
    }
} // End Namespace.

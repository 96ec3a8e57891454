/*
 * Keeps a list of locator serial numbers read from the database and raises a change notification
 * each time that list is replaced. The list is loaded on construction, after a CSV import, and
 * whenever a watched model reports DownloadComplete.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;


namespace Selmedex.DataModels
{
    public class DatabaseDataModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Controller whose two device models and own notifications are watched.
        /// </summary>
        private DeviceController dataModel;
        private List<string> serialNumbersInDatabase;

        public DatabaseDataModel(DeviceController model)
        {
            dataModel = model;
            // Subscribes to both device models and to the controller (whose DownloadComplete ends a
            // folder import) so a finished download or import triggers a reload; the handlers are
            // never removed, so this object lives as long as those models do.
            dataModel.I2DataModel.PropertyChanged += new PropertyChangedEventHandler(PropertyChangedHandler);
            dataModel.ISeriesDataModel.PropertyChanged += new PropertyChangedEventHandler(PropertyChangedHandler);
            dataModel.PropertyChanged += new PropertyChangedEventHandler(PropertyChangedHandler);
            // Loads the list immediately so SerialNumbersInDatabase is not null before the first
            // download.
            GetLocatorSerialNumbersFromDataBase();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public List<string> SerialNumbersInDatabase
        {
            get { return serialNumbersInDatabase; }
            set
            {
                serialNumbersInDatabase = value;
                // Notifies only when the list is assigned; changing the returned list in place
                // raises nothing.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SerialNumbersInDatabase"));
            }
        }

        internal void ImportFileToDatabase(string fileName, CultureInfo culture)
        {
            DataInterface.ImportCsvFileToDatabase(fileName, culture);
            // Reloads after the import so listeners see serial numbers the CSV added.
            GetLocatorSerialNumbersFromDataBase();
        }

        internal void GetLocatorSerialNumbersFromDataBase()
        {
            string[] locatorList = DataInterface.GetFleetLocatorList();
            // Builds a new list on each reload, so listeners get a fresh reference.
            SerialNumbersInDatabase = new List<string>(locatorList);
        }

        private void PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "DownloadComplete":
                    GetLocatorSerialNumbersFromDataBase();
                    break;
            }
        }
    }
}

/*
 * SQLite row types that also notify bindings: a device registration and the date the terms were
 * accepted. Each is keyed by an ID whose setter raises no change event.
 */
using System;

using SQLite;

namespace edge
{
    public class Registration : BaseModel
    {
        int id;
        string deviceName;
        string deviceID;
        string cellNumber;

        /// <summary>
        /// EdgeDatabase reads both types only under key 1, and SaveRegistrationAsync treats
        /// RegistrationID 0 as not yet saved.
        /// </summary>
        [PrimaryKey]
        public int RegistrationID
        {
            get { return id; }
            set { id = value; }
        }

        public string DeviceName { get => deviceName; set { deviceName = value; OnPropertyChanged("DeviceName"); } }
        public string DeviceID { get => deviceID; set { deviceID = value; OnPropertyChanged("DeviceID"); } }
        public string CellNumber { get => cellNumber; set { cellNumber = value; OnPropertyChanged("CellNumber"); } }
    }

    public class AcceptTerms : BaseModel
    {
        int id;
        DateTime dateAccepted;

        [PrimaryKey]
        public int AcceptTermsID
        {
            get { return id; }
            set { id = value; }
        }

        public DateTime DateAccepted { get => dateAccepted; set { dateAccepted = value; OnPropertyChanged("DateAccepted"); } }
    }
}

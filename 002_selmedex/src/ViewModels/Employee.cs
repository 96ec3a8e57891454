using System;

namespace Selmedex.ViewModels
{
    public class Employee
    {
        /// <summary>
        /// The wrapped cloud record supplies the names for ToString on every call.
        /// </summary>
        selmedex.DXManagerShield.ApiEmployee employee;

        /// <summary>
        /// ObjectID is a Guid that identifies an employee in the DXmanagers API in the Cloud.
        /// </summary>
        Guid? objectID = new Nullable<Guid>();

        /// <summary>
        /// Holds all neccessary members as defined in the BackendAPI.
        /// </summary>
        /// <param name="employee"></param>
        public Employee(selmedex.DXManagerShield.ApiEmployee employee)
        {
            this.employee = employee;
            this.objectID = employee.ObjectId;
        }

        /// <summary>
        /// Property ObjectID is used by UploadDataHandler when exporting to pdf.
        /// The ObjectID is needed to create and export to the DXmanager API.
        /// </summary>
        public Guid? ObjectID { get { return objectID; } }

        /// <summary>
        /// Returns the employees full name.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // A missing first or last name leaves only the space around the other part.
            return employee.FirstName + " " + employee.LastName;
        }
    }
}

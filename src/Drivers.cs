/*
 * Property bag of strings for a driver's details and one car's plate, type, priority and payment
 * fields; each property only stores and returns its private field, with no checks or conversion,
 * so dates and flags travel as text.
 */
namespace Entity
{
    /// <summary>
    /// A driver and one of their cars, as BoDrivers reads and writes them.
    /// </summary>
    public class Drivers
    {
        private string carNumberPlate;
        public string CarNumberPlate
        {
            get { return carNumberPlate; }
            set { carNumberPlate = value; }
        }

        private string driverName;
        public string DriverName
        {
            get { return driverName; }
            set { driverName = value; }
        }

        private string dob;
        public string Dob
        {
            get { return dob; }
            set { dob = value; }
        }

        private string personalCode;
        public string PersonalCode
        {
            get { return personalCode; }
            set { personalCode = value; }
        }

        private string email;
        public string Email
        {
            get { return email; }
            set { email = value; }
        }

        private string phoneNumber;
        public string PhoneNumber
        {
            get { return phoneNumber; }
            set { phoneNumber = value; }
        }

        private string address;
        public string Address
        {
            get { return address; }
            set { address = value; }
        }

        private string type;
        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        private string isPriority;
        /// <summary>
        /// Holds "True" or "False" as text; the tests expect AddCar to reject other text such as
        /// "maybe" and store nothing.
        /// </summary>
        public string IsPriority
        {
            get { return isPriority; }
            set { isPriority = value; }
        }

        private string paymentDate;
        /// <summary>
        /// Written as date text, optionally with a time; read back, the tests expect
        /// culture-formatted DateTime text, or "" for a car saved with an empty date.
        /// </summary>
        public string PaymentDate
        {
            get { return paymentDate; }
            set { paymentDate = value; }
        }

        private string isPaid;
        /// <summary>
        /// Left unset by registration; ShowInfoMain reads it as "" until UpdatePayment records
        /// "True".
        /// </summary>
        public string IsPaid
        {
            get { return isPaid; }
            set { isPaid = value; }
        }
    }
}

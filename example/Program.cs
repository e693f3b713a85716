// Example: registers two drivers with a car each, records visits and prints what the library reads back.
// Usage: dotnet run --project example -- "CONNECTION_STRING"
using System;
using Business;
using Entity;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            BoDrivers drivers = new BoDrivers();
            // Both objects take the same connection string and keep it for later calls; with no
            // argument, args[0] throws before anything is written.
            drivers.ConnectionString = args[0];
            BoHistory history = new BoHistory();
            history.ConnectionString = args[0];

            Drivers[] cars =
            {
                new Drivers { DriverName = "Ann Lee", Dob = "1990-05-01", PersonalCode = "P-100", Email = "ann@example.com", PhoneNumber = "555-0100", Address = "1 High St", CarNumberPlate = "ABC123", Type = "Sedan", IsPriority = "True", PaymentDate = "2026-12-01" },
                new Drivers { DriverName = "Bob Ray", Dob = "1985-11-20", PersonalCode = "P-200", Email = "", PhoneNumber = "555-0200", Address = "2 Low St", CarNumberPlate = "XYZ789", Type = "Van", IsPriority = "False", PaymentDate = "" }
            };
            // Add and AddCar return text rather than throwing: "True" on success, otherwise the
            // error text, so a second run against the same database prints duplicate-key
            // SqlException text instead of True.
            foreach (Drivers car in cars)
                Console.WriteLine("Add " + car.PersonalCode + ": " + drivers.Add(car) + ", AddCar " + car.CarNumberPlate + ": " + drivers.AddCar(car));
            // Each entry splits at the space into a plate and a date; ABC123 gets three visits,
            // two of them on 2026-12-11.
            foreach (string visit in new[] { "ABC123 2026-12-10", "ABC123 2026-12-11", "XYZ789 2026-12-11", "ABC123 2026-12-11" })
                Console.WriteLine("AddHistory " + visit + ": " + history.AddHistory(new History { CarNumberPlate = visit.Split(' ')[0], Date = visit.Split(' ')[1] }));

            Console.WriteLine("loadAll:");
            foreach (Drivers d in drivers.loadAll())
                Console.WriteLine("  " + d.CarNumberPlate + " | " + d.DriverName + " | " + d.Dob + " | " + d.Type + " | priority " + d.IsPriority + " | paid on " + d.PaymentDate);
            Console.WriteLine("SearchByDriverName(\"ray\"):");
            // Bob Ray matches although the fragment is lowercase, as the tests find for name
            // fragments.
            foreach (Drivers d in drivers.SearchByDriverName("ray"))
                Console.WriteLine("  " + d.CarNumberPlate + " | " + d.DriverName);
            Drivers info = drivers.ShowInfoMain("ABC123");
            // IsPaid prints as '' here, since nothing has called UpdatePayment for this car.
            Console.WriteLine("ShowInfoMain(ABC123): " + info.DriverName + ", priority " + info.IsPriority + ", paid '" + info.IsPaid + "'");
            // On a fresh database this prints 2, because it counts distinct cars and ABC123's two
            // visits that day count once, while CountPlate below counts visits and gives 2, and
            // CountPlatebyMonth gives 3.
            Console.WriteLine("Countday(2026-12-11): " + history.Countday("2026-12-11") + " cars");
            Console.WriteLine("CountMonth(12, 2026): " + history.CountMonth("12", "2026") + " cars");
            Console.WriteLine("CountYear(2026): " + history.CountYear("2026") + " cars");
            Console.WriteLine("CountPlate(2026-12-11, ABC123): " + history.CountPlate("2026-12-11", "ABC123") + " visits");
            Console.WriteLine("CountPlatebyMonth(12, 2026, ABC123): " + history.CountPlatebyMonth("12", "2026", "ABC123") + " visits");
        }
    }
}

/*
 * Runs BoDrivers and BoHistory over a real SqlClient connection to the TDS stub, which keeps its
 * rows in a temporary SQLite file. xUnit builds StandInFixture once for the class, so all tests
 * share one server and database while each gets a new LibraryTests with fresh BoDrivers and
 * BoHistory objects. Register and Visit write rows and assert each write returns "True"; the tests
 * then read back through lookup, search and count methods and compare plates that Plates sorts, so
 * database row order does not matter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Business;
using Entity;
using StandIn;
using Xunit;

namespace CarParking.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in on a free port with a fresh database made from the schema script.
    /// </summary>
    public class StandInFixture
    {
        public readonly string ConnectionString;

        public StandInFixture()
        {
            // A new GUID-named file for each fixture, so each run starts with no tables and the
            // schema script runs.
            string database = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            // Port 0 lets the listener take a free port, read back through server.Port; the schema
            // file is looked for beside the test binaries.
            TdsServer server = new TdsServer(0, database, Path.Combine(AppContext.BaseDirectory, "AutoCarParking.sql"));
            // Run never returns, so it gets its own thread; as a background thread it does not
            // keep the test process alive after the tests end.
            new Thread(server.Run) { IsBackground = true }.Start();
            // Encrypt=False matches the stub's refusal of TLS; the user and password are arbitrary
            // because its login accepts any.
            ConnectionString = "Data Source=127.0.0.1," + server.Port + ";Initial Catalog=AutoCarParking;User ID=sa;Password=x;Encrypt=False";
        }
    }

    /// <summary>
    /// One test a job of BoDrivers and BoHistory, then the rules they rest on. Each test has its own
    /// codes, plates and visit years.
    /// </summary>
    public class LibraryTests : IClassFixture<StandInFixture>
    {
        private readonly BoDrivers drivers = new BoDrivers();
        private readonly BoHistory history = new BoHistory();

        public LibraryTests(StandInFixture standIn)
        {
            drivers.ConnectionString = standIn.ConnectionString;
            history.ConnectionString = standIn.ConnectionString;
        }

        /// <summary>
        /// Fills every driver and car field, including a payment date with a time, and fails the
        /// test unless both writes return "True"; the object is returned so a test can change it
        /// and send it again.
        /// </summary>
        private Drivers Register(string code, string name, string plate)
        {
            Drivers p = new Drivers { DriverName = name, Dob = "1990-05-01", PersonalCode = code, Email = code + "@mail.test", PhoneNumber = "555-" + code, Address = "1 " + code + " St", CarNumberPlate = plate, Type = "Sedan", IsPriority = "True", PaymentDate = "2026-01-15 08:30:00" };
            Assert.Equal("True", drivers.Add(p));
            Assert.Equal("True", drivers.AddCar(p));
            return p;
        }

        private void Visit(string plate, params string[] dates)
        {
            foreach (string date in dates)
                Assert.Equal("True", history.AddHistory(new History { CarNumberPlate = plate, Date = date }));
        }

        /// <summary>
        /// Takes a non-generic IEnumerable so it accepts both driver lists and BoHistory's
        /// ArrayList results; any entry that is not Drivers is cast to History.
        /// </summary>
        private static List<string> Plates(IEnumerable entries)
        {
            List<string> plates = new List<string>();
            foreach (object entry in entries)
                plates.Add(entry is Drivers ? ((Drivers)entry).CarNumberPlate : ((History)entry).CarNumberPlate);
            plates.Sort();
            return plates;
        }

        [Fact]
        public void Add_RegistersDriver()
        {
            // A driver with no car fields is accepted by Add alone.
            Assert.Equal("True", drivers.Add(new Drivers { DriverName = "Ada", Dob = "1980-02-03", PersonalCode = "J1", Email = "", PhoneNumber = "1", Address = "A" }));
            Assert.Equal("Ada", drivers.Personal("J1").DriverName);
        }

        [Fact]
        public void AddCar_LinksCarToItsDriver()
        {
            Register("J2", "Bea", "J2-CAR");
            Assert.Equal("Bea", drivers.ShowByCarPlate("J2-CAR").DriverName);
        }

        [Fact]
        public void LoadAll_ListsEachCarWithItsDriver()
        {
            Drivers p = Register("J3", "Cyd", "J3-A");
            // Reusing the object with a new plate and calling only AddCar gives the same driver a
            // second car.
            p.CarNumberPlate = "J3-B";
            p.PaymentDate = "";
            Assert.Equal("True", drivers.AddCar(p));
            List<Drivers> cars = new List<Drivers>();
            foreach (Drivers d in drivers.loadAll())
                if (d.PersonalCode == "J3")
                    cars.Add(d);
            Assert.Equal(new[] { "J3-A", "J3-B" }, Plates(cars));
            Assert.All(cars, d => Assert.Equal("Cyd", d.DriverName));
            // Dates come back as DateTime.ToString text in the current culture, not as the text
            // written, so the expected value is formatted the same way.
            Assert.Equal(new DateTime(2026, 1, 15, 8, 30, 0).ToString(), cars.Find(d => d.CarNumberPlate == "J3-A").PaymentDate);
            // A car saved with an empty payment date reads back as "", not null.
            Assert.Equal("", cars.Find(d => d.CarNumberPlate == "J3-B").PaymentDate);
        }

        [Fact]
        public void Update_ChangesDriverAndCar()
        {
            Drivers p = Register("J4", "Dan", "J4-CAR");
            p.DriverName = "Dan Moss";
            p.Type = "Van";
            p.IsPriority = "False";
            // One Update call changes both the driver's name and the car's type and priority.
            Assert.Equal("True", drivers.Update(p));
            Assert.Equal("Dan Moss", drivers.Personal("J4").DriverName);
            Assert.Equal("Van", drivers.loadDriver("J4-CAR").Type);
            Assert.Equal("False", drivers.loadDriver("J4-CAR").IsPriority);
        }

        [Fact]
        public void LoadDriver_FindsCarByPlate()
        {
            Register("J5", "Eve", "J5-CAR");
            Drivers car = drivers.loadDriver("J5-CAR");
            Assert.Equal(new[] { "J5-CAR", "Sedan", "True" }, new[] { car.CarNumberPlate, car.Type, car.IsPriority });
        }

        [Fact]
        public void Personal_ReadsDriverDetails()
        {
            Register("J6", "Fay", "J6-CAR");
            Drivers d = drivers.Personal("J6");
            Assert.Equal(new[] { "Fay", new DateTime(1990, 5, 1).ToString(), "J6", "J6@mail.test", "555-J6", "1 J6 St" }, new[] { d.DriverName, d.Dob, d.PersonalCode, d.Email, d.PhoneNumber, d.Address });
            // Personal reads only the driver, so the car plate stays null.
            Assert.Null(d.CarNumberPlate);
        }

        [Fact]
        public void SearchByCarNumberPlate_MatchesPlateFragment()
        {
            Register("J7", "Gus", "J7-X1");
            Register("J7B", "Gia", "J7-X2");
            Register("J7C", "Gil", "J7-Y1");
            // The lowercase fragment matches "J7-X1" and "J7-X2" inside the plate; "J7-Y1" has no
            // "7-X" and is left out.
            Assert.Equal(new[] { "J7-X1", "J7-X2" }, Plates(drivers.SearchByCarNumberPlate("7-x")));
        }

        [Fact]
        public void SearchByDriverName_MatchesNameFragment()
        {
            Register("J8", "Hal Kowalczyk", "J8-A");
            Register("J8B", "Kowalczyka Ho", "J8-B");
            Register("J8C", "Hank Kowal", "J8-C");
            // "Kowalczyka Ho" matches because it contains the fragment; "Hank Kowal" is too short
            // to contain it.
            Assert.Equal(new[] { "J8-A", "J8-B" }, Plates(drivers.SearchByDriverName("kowalczyk")));
        }

        [Fact]
        public void Delete_RemovesVisitsCarsAndDriver()
        {
            Drivers p = Register("J9", "Ian", "J9-CAR");
            Drivers van = new Drivers { PersonalCode = "J9", CarNumberPlate = "J9-VAN", Type = "Van", IsPriority = "False", PaymentDate = "" };
            Assert.Equal("True", drivers.AddCar(van));
            Visit("J9-CAR", "2009-01-01");
            Visit("J9-VAN", "2009-01-02");
            // After Delete the driver, both cars and the visits of both cars are gone; no other
            // test uses 2009, so the year counts can only see these visits.
            Assert.Equal("True", drivers.Delete(p));
            Assert.Null(drivers.Personal("J9").PersonalCode);
            Assert.Null(drivers.loadDriver("J9-CAR").CarNumberPlate);
            Assert.Null(drivers.loadDriver("J9-VAN").CarNumberPlate);
            Assert.Equal(0, history.CountPlateByYear("2009", "J9-CAR"));
            Assert.Equal(0, history.CountPlateByYear("2009", "J9-VAN"));
        }

        [Fact]
        public void UpdatePayment_RecordsDateAndPaid()
        {
            Drivers p = Register("J10", "Jo", "J10-CAR");
            p.IsPaid = "True";
            p.PaymentDate = "2026-03-04 10:15:00";
            Assert.Equal("True", drivers.UpdatePayment(p));
            Assert.Equal(new DateTime(2026, 3, 4, 10, 15, 0).ToString(), drivers.ShowByCarPlate("J10-CAR").PaymentDate);
            Assert.Equal("True", drivers.ShowInfoMain("J10-CAR").IsPaid);
        }

        [Fact]
        public void ShowByCarPlate_ReadsPaymentView()
        {
            Register("J11", "Kim", "J11-CAR");
            Drivers d = drivers.ShowByCarPlate("J11-CAR");
            Assert.Equal(new[] { "J11-CAR", "Kim", "J11", "J11@mail.test", "1 J11 St", new DateTime(2026, 1, 15, 8, 30, 0).ToString() }, new[] { d.CarNumberPlate, d.DriverName, d.PersonalCode, d.Email, d.Address, d.PaymentDate });
        }

        [Fact]
        public void ShowInfoMain_ReadsPriorityAndUnsetPaid()
        {
            Register("J12", "Lu", "J12-CAR");
            Drivers d = drivers.ShowInfoMain("J12-CAR");
            // No payment was recorded, so IsPaid reads as an empty string rather than null.
            Assert.Equal(new[] { "J12-CAR", "Lu", "True", "" }, new[] { d.CarNumberPlate, d.DriverName, d.IsPriority, d.IsPaid });
        }

        [Fact]
        public void AddHistory_RecordsVisit()
        {
            Assert.Equal("True", history.AddHistory(new History { CarNumberPlate = "H13", Date = "2013-05-06" }));
            Assert.Equal(1, history.CountPlate("2013-05-06", "H13"));
        }

        [Fact]
        public void PlateVisits_ByDayMonthAndYear()
        {
            Visit("H14-A", "2014-03-05", "2014-03-05", "2014-03-20", "2014-04-01");
            Visit("H14-B", "2014-03-05");
            // One entry per visit that day for plates containing "H14", so H14-A appears twice and
            // its later visits are left out.
            ArrayList day = history.SearchByCarNumberPlate("2014-03-05", "H14");
            Assert.Equal(new[] { "H14-A", "H14-A", "H14-B" }, Plates(day));
            Assert.Equal(new DateTime(2014, 3, 5).ToString(), ((History)day[0]).Date);
            // Month "3" matches visits written as "2014-03-..."; H14-A has three of them, and the
            // April visit is excluded.
            Assert.Equal(3, history.SearchCarByMonth("3", "2014", "H14-A").Count);
            Assert.Equal(new[] { "H14-A", "H14-A", "H14-A", "H14-A", "H14-B" }, Plates(history.SearchCarByYear("2014", "H14-")));
        }

        [Fact]
        public void DistinctCars_ByDayMonthAndYear()
        {
            Visit("H15-A", "2015-06-01", "2015-06-01", "2015-07-01");
            Visit("H15-B", "2015-06-02");
            // One entry per car, even though H15-A visited twice that day.
            Assert.Equal(new[] { "H15-A" }, Plates(history.SearchByDate("2015-06-01")));
            Assert.Equal(new[] { "H15-A", "H15-B" }, Plates(history.SearchByMonth("06", "2015")));
            Assert.Equal(new[] { "H15-A", "H15-B" }, Plates(history.SearchByYear("2015")));
        }

        [Fact]
        public void DistinctCarCounts_ByDayMonthAndYear()
        {
            Visit("H16-A", "2016-06-01", "2016-06-01", "2016-06-09");
            Visit("H16-B", "2016-06-09");
            Visit("H16-C", "2016-08-01");
            Assert.Equal(1, history.Countday("2016-06-01"));
            // June 2016 has H16-A and H16-B, 2 distinct cars although H16-A has three visits; the
            // year adds H16-C for 3.
            Assert.Equal(2, history.CountMonth("6", "2016"));
            Assert.Equal(3, history.CountYear("2016"));
        }

        [Fact]
        public void PlateVisitCounts_ByDayMonthAndYear()
        {
            Visit("H17-A", "2017-02-01", "2017-02-01", "2017-02-09", "2017-05-01");
            Visit("H17-B", "2017-02-01");
            // These count visits, not cars: 2 on 2017-02-01, 3 in February, 4 in 2017, and H17-B's
            // visit is never counted.
            Assert.Equal(2, history.CountPlate("2017-02-01", "H17-A"));
            Assert.Equal(3, history.CountPlatebyMonth("02", "2017", "H17-A"));
            Assert.Equal(4, history.CountPlateByYear("2017", "H17-A"));
        }

        [Fact]
        public void DuplicateKeys_ReturnErrorText()
        {
            Drivers p = Register("R1", "Max", "R1-CAR");
            // A repeated personal code or plate gives the exception's text, starting with its type
            // name, instead of a thrown exception.
            Assert.StartsWith("System.Data.SqlClient.SqlException", drivers.Add(p));
            Assert.StartsWith("System.Data.SqlClient.SqlException", drivers.AddCar(p));
        }

        [Fact]
        public void AddCar_PriorityNotBit_ReturnsErrorAndStoresNothing()
        {
            Drivers p = new Drivers { PersonalCode = "R2", CarNumberPlate = "R2-CAR", Type = "Van", IsPriority = "maybe", PaymentDate = "" };
            // "maybe" is not "True" or "False", so AddCar returns something other than "True" and
            // the lookup below finds no car.
            Assert.NotEqual("True", drivers.AddCar(p));
            Assert.Null(drivers.loadDriver("R2-CAR").CarNumberPlate);
        }

        [Fact]
        public void UnknownPlateOrCode_GivesUnsetEntry()
        {
            // Lookups that find nothing return an object whose fields are still null, not null
            // itself.
            Assert.Null(drivers.loadDriver("NO-SUCH").CarNumberPlate);
            Assert.Null(drivers.Personal("NO-SUCH").PersonalCode);
            Assert.Null(drivers.ShowByCarPlate("NO-SUCH").CarNumberPlate);
            Assert.Null(drivers.ShowInfoMain("NO-SUCH").CarNumberPlate);
        }

        [Fact]
        public void NullDateOrMonth_FindsAndCountsNothing()
        {
            Visit("R4-CAR", "2018-01-01");
            // A null date or month yields empty results and zero counts rather than an exception.
            Assert.Empty(history.SearchByCarNumberPlate(null, "R4-CAR"));
            Assert.Empty(history.SearchCarByMonth(null, "2018", "R4-CAR"));
            Assert.Empty(history.SearchByDate(null));
            Assert.Equal(0, history.CountMonth(null, "2018"));
            Assert.Equal(0, history.CountPlatebyMonth(null, "2018", "R4-CAR"));
        }

        [Fact]
        public void Searches_MatchFragment_CountPlate_NeedsExactPlate()
        {
            Visit("R5-ABC", "2019-01-01");
            Assert.Equal(new[] { "R5-ABC" }, Plates(history.SearchByCarNumberPlate("2019-01-01", "5-AB")));
            // Search methods match a plate fragment, but CountPlate needs the whole plate, so
            // "R5-AB" counts 0.
            Assert.Equal(0, history.CountPlate("2019-01-01", "R5-AB"));
            Assert.Equal(1, history.CountPlate("2019-01-01", "R5-ABC"));
        }
    }
}

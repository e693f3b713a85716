/*
 * Reads and writes drivers and their cars in a SQL Server database through ADO.NET, moving each
 * row into or out of a Drivers object whose fields are all strings. Every method builds and opens
 * its own SqlConnection from ConnectionString, so that property must be set before any call, and
 * no connection is kept between calls. The listing and search methods join Driver to Car on
 * PersonalCode, giving one Drivers per car, while the single-row lookups fill one Drivers from the
 * last matching row. Add, AddCar, Update and UpdatePayment return the string "True" on success and
 * the exception text on failure; Delete returns "True" or lets the exception escape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Collections;
using Entity;

namespace Business
{
    public class BoDrivers
    {
        private string connectionString;
        /// <summary>
        /// Connection string read by every method; each call creates a fresh connection from it, so
        /// a new value takes effect on the next call.
        /// </summary>
        public string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value; }
        }

        /// <summary>
        /// Returns an ArrayList of Drivers, one per car that has a matching driver. The inner join
        /// leaves out a driver with no car and a car whose PersonalCode matches no driver.
        /// </summary>
        public IList loadAll()
        {
            string sel = "select [Car].[CarNumberPlate],[Driver].[DriverName],[Driver].[Dob],[Car].[PersonalCode],[Driver].[Email],[Driver].[PhoneNumber],[Driver].[Address],[Car].[Type],[Car].[IsPriority],[Car].[PaymentDate] from Driver INNER JOIN Car ON Driver.PersonalCode = Car.PersonalCode";
            using SqlConnection con = new SqlConnection(ConnectionString);
            SqlCommand cmd = new SqlCommand(sel, con);

            // The using declaration disposes the connection when the method ends, so it is
            // released even if reading throws before the explicit Close.
            con.Open();
            SqlDataReader red = cmd.ExecuteReader();
            ArrayList List = new ArrayList();
            // Every column, dates and bit flags included, becomes text through ToString: a NULL
            // column gives an empty string and IsPriority gives True or False.
            while (red.Read())
            {
                // A new Drivers is made for each row, so the entries in the list share no state.
                Drivers p = new Drivers();
                p.CarNumberPlate = red["CarNumberPlate"].ToString();
                p.DriverName = red["DriverName"].ToString();
                p.Dob = red["Dob"].ToString();
                p.PersonalCode = red["PersonalCode"].ToString();
                p.Email = red["Email"].ToString();
                p.PhoneNumber = red["PhoneNumber"].ToString();
                p.Address = red["Address"].ToString();
                p.Type = red["Type"].ToString();
                p.IsPriority = red["IsPriority"].ToString();
                p.PaymentDate = red["PaymentDate"].ToString();
                List.Add(p);
            }
            con.Close();
            return List;
        }

        /// <summary>
        /// Inserts only the Driver row. The listing methods use an inner join on PersonalCode, so
        /// the driver appears there only after AddCar stores a car with the same code.
        /// </summary>
        public string Add(Drivers p)
        {
            // Creating the connection, binding and running the insert all sit inside the try. Any
            // failure, such as a bad connection string or a rejected row, is returned as the
            // exception's text instead of being thrown.
            try
            {
                using SqlConnection con = new SqlConnection(ConnectionString);
                string sel = "insert into [Driver](DriverName,Dob,PersonalCode,Email,PhoneNumber,Address) values(@DriverName,@Dob,@PersonalCode,@Email,@PhoneNumber,@Address)";
                SqlCommand cmd = new SqlCommand(sel, con);

                // Parameters are declared with SQL types and filled afterwards. A string value is
                // converted to the declared type when the command runs, so a Dob string that
                // cannot be read as a date makes the call fail and return the error text.
                cmd.Parameters.Add("DriverName", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("Dob", System.Data.SqlDbType.Date);
                cmd.Parameters.Add("PersonalCode", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("Email", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("PhoneNumber", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("Address", System.Data.SqlDbType.NVarChar);

                // An empty string is stored as NULL rather than as an empty value; each column
                // below follows the same rule.
                if(p.DriverName == "")
                    cmd.Parameters["DriverName"].Value = DBNull.Value;
                else
                    cmd.Parameters["DriverName"].Value = p.DriverName;
                if (p.Dob == "")
                    cmd.Parameters["Dob"].Value = DBNull.Value;
                else
                    cmd.Parameters["Dob"].Value = p.Dob;
                if (p.PersonalCode == "")
                    cmd.Parameters["PersonalCode"].Value = DBNull.Value;
                else
                    cmd.Parameters["PersonalCode"].Value = p.PersonalCode;
                if (p.Email == "")
                    cmd.Parameters["Email"].Value = DBNull.Value;
                else
                    cmd.Parameters["Email"].Value = p.Email;
                if (p.PhoneNumber == "")
                    cmd.Parameters["PhoneNumber"].Value = DBNull.Value;
                else
                    cmd.Parameters["PhoneNumber"].Value = p.PhoneNumber;
                if (p.Address == "")
                    cmd.Parameters["Address"].Value = DBNull.Value;
                else
                    cmd.Parameters["Address"].Value = p.Address;
                // The connection is opened only after every parameter is set, so it stays open
                // just for the one statement.
                con.Open();
                cmd.ExecuteNonQuery();
                con.Close();
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            return "True";
        }

        /// <summary>
        /// Inserts one Car row tied to its driver by PersonalCode; the join in the listing and
        /// search methods only finds the car if that code matches a Driver row.
        /// </summary>
        public string AddCar(Drivers p)
        {
            try
            {
                using SqlConnection con = new SqlConnection(ConnectionString);
                string sel = "insert into [Car](CarNumberPlate,Type,IsPriority,PersonalCode,PaymentDate) values(@CarNumberPlate,@Type,@IsPriority,@PersonalCode,@PaymentDate)";
                SqlCommand cmd = new SqlCommand(sel, con);

                cmd.Parameters.Add("CarNumberPlate", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("Type", System.Data.SqlDbType.NVarChar);
                // IsPriority is a bit column filled from a string. True or False, the text
                // loadDriver produces when it reads the column back, converts to a bit.
                cmd.Parameters.Add("IsPriority", System.Data.SqlDbType.Bit);
                cmd.Parameters.Add("PersonalCode", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("PaymentDate", System.Data.SqlDbType.DateTime);

                
                    // The plate is bound as given, without the empty-to-NULL mapping applied to
                    // the columns after it.
                    cmd.Parameters["CarNumberPlate"].Value = p.CarNumberPlate;
                if (p.Type == "")
                    cmd.Parameters["Type"].Value = DBNull.Value;
                else
                    cmd.Parameters["Type"].Value = p.Type;
                if (p.IsPriority == "")
                    cmd.Parameters["IsPriority"].Value = DBNull.Value;
                else
                    cmd.Parameters["IsPriority"].Value = p.IsPriority;

                if (p.PersonalCode == "")
                    cmd.Parameters["PersonalCode"].Value = DBNull.Value;
                else
                    cmd.Parameters["PersonalCode"].Value = p.PersonalCode;
                // PaymentDate goes into a DateTime parameter: an empty string becomes NULL, and
                // any other string has to convert to a date and time when the command runs.
                if (p.PaymentDate == "")
                    cmd.Parameters["PaymentDate"].Value = DBNull.Value;
                else
                    cmd.Parameters["PaymentDate"].Value = p.PaymentDate;




                con.Open();
                cmd.ExecuteNonQuery();
                con.Close();
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            return "True";
        }

        /// <summary>
        /// Runs two statements on one connection: the Driver row found by PersonalCode, then the
        /// Car row found by CarNumberPlate. They run one after the other with no transaction, so if
        /// the second fails the first stays applied and the exception text is returned.
        /// </summary>
        public string Update(Drivers p)
        {
            try
            {
                using SqlConnection con = new SqlConnection(ConnectionString);
                // Each statement uses the incoming value both as its key and as the new value of
                // that key column. The key columns keep their current values, so neither statement
                // can change a plate or a personal code.
                string sel = "UPDATE Driver SET DriverName = @DriverName,Dob = @Dob,PersonalCode = @PersonalCode,Email = @Email,PhoneNumber = @PhoneNumber,Address = @Address WHERE PersonalCode = @PersonalCode"; string sel1 = "UPDATE Car SET CarNumberPlate = @CarNumberPlate,Type = @Type,IsPriority = @IsPriority WHERE CarNumberPlate = @CarNumberPlate ";
                SqlCommand cmd = new SqlCommand(sel, con);

                cmd.Parameters.Add("DriverName", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("Dob", System.Data.SqlDbType.Date);
                cmd.Parameters.Add("PersonalCode", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("Email", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("PhoneNumber", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("Address", System.Data.SqlDbType.NVarChar);

                // DriverName is bound as given; only the columns after it map an empty string to
                // NULL.
                cmd.Parameters["DriverName"].Value = p.DriverName;
                if (p.Dob == "")
                    cmd.Parameters["Dob"].Value = DBNull.Value;
                else
                    cmd.Parameters["Dob"].Value = p.Dob;
                if (p.PersonalCode == "")
                    cmd.Parameters["PersonalCode"].Value = DBNull.Value;
                else
                    cmd.Parameters["PersonalCode"].Value = p.PersonalCode;
                if (p.Email == "")
                    cmd.Parameters["Email"].Value = DBNull.Value;
                else
                    cmd.Parameters["Email"].Value = p.Email;
                if (p.PhoneNumber == "")
                    cmd.Parameters["PhoneNumber"].Value = DBNull.Value;
                else
                    cmd.Parameters["PhoneNumber"].Value = p.PhoneNumber;
                if (p.Address == "")
                    cmd.Parameters["Address"].Value = DBNull.Value;
                else
                    cmd.Parameters["Address"].Value = p.Address;
                
                // The connection is closed after the Driver update and opened again for the Car
                // update; a closed SqlConnection can be reopened.
                con.Open();
                cmd.ExecuteNonQuery();
                con.Close();

                // cmd1 has its own parameter collection, so none of the values bound on cmd carry
                // over and each is set again below.
                SqlCommand cmd1 = new SqlCommand(sel1, con);


                cmd1.Parameters.Add("CarNumberPlate", System.Data.SqlDbType.NVarChar);
                cmd1.Parameters.Add("Type", System.Data.SqlDbType.NVarChar);
                cmd1.Parameters.Add("IsPriority", System.Data.SqlDbType.Bit);
                cmd1.Parameters.Add("PersonalCode", System.Data.SqlDbType.NVarChar);

                cmd1.Parameters["CarNumberPlate"].Value = p.CarNumberPlate;
                if (p.Type == "")
                    cmd1.Parameters["Type"].Value = DBNull.Value;
                else
                    cmd1.Parameters["Type"].Value = p.Type;
                if (p.IsPriority == "")
                    cmd1.Parameters["IsPriority"].Value = DBNull.Value;
                else
                    cmd1.Parameters["IsPriority"].Value = p.IsPriority;
                if (p.PersonalCode == "")
                    cmd1.Parameters["PersonalCode"].Value = DBNull.Value;
                else
                    cmd1.Parameters["PersonalCode"].Value = p.PersonalCode;

                con.Open();
                cmd1.ExecuteNonQuery();
                con.Close();


                // Reached only when both statements ran without throwing.
                return "True";
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Fills only CarNumberPlate, Type and IsPriority from the Car table; the other properties
        /// of the returned Drivers are left unset.
        /// </summary>
        public Drivers loadDriver(string plate)
        {
            using SqlConnection con = new SqlConnection(ConnectionString);
            string sel = "SELECT [CarNumberPlate],[Type],[IsPriority] FROM [Car] WHERE CarNumberPlate = @plate";
            SqlCommand com = new SqlCommand(sel, con);
            com.Parameters.Add("plate", System.Data.SqlDbType.NVarChar);

            com.Parameters["plate"].Value = plate;
            con.Open();
            SqlDataReader reader = com.ExecuteReader();
            Drivers driver = new Drivers();
            // If several rows match, the last one read overwrites the earlier ones. If none match,
            // a fresh Drivers comes back rather than null, so an empty CarNumberPlate shows that
            // nothing was found.
            while (reader.Read())
            {
                driver.CarNumberPlate = reader["CarNumberPlate"].ToString();
                driver.Type = reader["Type"].ToString();
                driver.IsPriority = reader["IsPriority"].ToString();
            }
            con.Close();
            return driver;
        }

        /// <summary>
        /// Same pattern as loadDriver, applied to the Driver row with the given PersonalCode,
        /// filling only the six driver columns.
        /// </summary>
        public Drivers Personal(string code)
        {
            using SqlConnection con = new SqlConnection(ConnectionString);
            string sel = "SELECT [DriverName],[Dob],[PersonalCode],[Email],[PhoneNumber],[Address] FROM [Driver] WHERE PersonalCode = @code";
            SqlCommand com = new SqlCommand(sel, con);
            com.Parameters.Add("code", System.Data.SqlDbType.NVarChar);
            com.Parameters["code"].Value = code;
            con.Open();
            SqlDataReader reader = com.ExecuteReader();
            Drivers driver = new Drivers();
            while (reader.Read())
            {
                
                driver.DriverName = reader["DriverName"].ToString();
                // Dob is read from a date column, so ToString gives the DateTime in the current
                // culture with a time part, not the string that was passed to Add.
                driver.Dob = reader["Dob"].ToString();
                driver.PersonalCode = reader["PersonalCode"].ToString();
                driver.Email = reader["Email"].ToString();
                driver.PhoneNumber = reader["PhoneNumber"].ToString();
                driver.Address = reader["Address"].ToString();
               
            }
            con.Close();
            return driver;
        }

        /// <summary>
        /// Finds cars whose plate contains the input, joined to their drivers. Unlike loadAll,
        /// PaymentDate is not selected, so it stays unset on each result.
        /// </summary>
        public ArrayList SearchByCarNumberPlate(string carNumber)
        {
            using SqlConnection con = new SqlConnection(ConnectionString);

            string sel = "select [Car].[CarNumberPlate],[Driver].[DriverName],[Driver].[Dob],[Car].[PersonalCode],[Driver].[Email],[Driver].[PhoneNumber],[Driver].[Address],[Car].[Type],[Car].[IsPriority] from Driver INNER JOIN Car ON Driver.PersonalCode = Car.PersonalCode WHERE CarNumberPlate LIKE @CarNumberPlate";
            SqlCommand cmd = new SqlCommand(sel, con);
             cmd.Parameters.Add("CarNumberPlate", System.Data.SqlDbType.NVarChar);
         
                 // The value is wrapped in %, so 12 becomes %12% and matches any plate containing
                 // 12. An empty or null input gives %%, which matches every non-NULL plate. A % or
                 // _ typed by the user keeps its LIKE meaning.
                 cmd.Parameters["CarNumberPlate"].Value = "%"+ carNumber +"%";
             con.Open();
             SqlDataReader red = cmd.ExecuteReader();
             ArrayList List = new ArrayList();
             while (red.Read())
             {
                 Drivers p = new Drivers();
                 p.CarNumberPlate = red["CarNumberPlate"].ToString();
                 p.DriverName = red["DriverName"].ToString();
                 p.Dob = red["Dob"].ToString();
                 p.PersonalCode = red["PersonalCode"].ToString();
                 p.Email = red["Email"].ToString();
                 p.PhoneNumber = red["PhoneNumber"].ToString();
                 p.Address = red["Address"].ToString();
                 p.Type = red["Type"].ToString();
                 p.IsPriority = red["IsPriority"].ToString();
                 List.Add(p);
             }
             con.Close();
            return List;
        }

        /// <summary>
        /// Applies the substring search of SearchByCarNumberPlate to DriverName; a driver with
        /// several cars appears once per car.
        /// </summary>
        public ArrayList SearchByDriverName(string name)
        {
            using SqlConnection con = new SqlConnection(ConnectionString);
            string sel = "select [Car].[CarNumberPlate],[Driver].[DriverName],[Driver].[Dob],[Car].[PersonalCode],[Driver].[Email],[Driver].[PhoneNumber],[Driver].[Address],[Car].[Type],[Car].[IsPriority] from Driver INNER JOIN Car ON Driver.PersonalCode = Car.PersonalCode WHERE DriverName LIKE @DriverName";
            SqlCommand cmd = new SqlCommand(sel, con);
             cmd.Parameters.Add("DriverName", System.Data.SqlDbType.NVarChar);
           
                 // As with plates, an input of Ann becomes %Ann% and matches any name containing
                 // Ann; an empty input matches every non-NULL name.
                 cmd.Parameters["DriverName"].Value = "%" + name + "%";
             
             con.Open();
             SqlDataReader red = cmd.ExecuteReader();
             ArrayList List = new ArrayList();
             while (red.Read())
             {
                 Drivers p = new Drivers();
                 p.CarNumberPlate = red["CarNumberPlate"].ToString();
                 p.DriverName = red["DriverName"].ToString();
                 p.Dob = red["Dob"].ToString();
                 p.PersonalCode = red["PersonalCode"].ToString();
                 p.Email = red["Email"].ToString();
                 p.PhoneNumber = red["PhoneNumber"].ToString();
                 p.Address = red["Address"].ToString();
                 p.Type = red["Type"].ToString();
                 p.IsPriority = red["IsPriority"].ToString();
                 List.Add(p);
             }
             con.Close();
            return List;
        }

        /// <summary>
        /// Deletes in child-to-parent order: the visits of the plate and of all the driver's cars
        /// first, then the driver's cars, then the driver. The reverse order would break the links
        /// from History and Car to their parent rows.
        /// </summary>
        public string Delete(Drivers p)
        {
            using SqlConnection con = new SqlConnection(ConnectionString);
            // Removes the visits recorded under the plate passed in, whichever PersonalCode owns
            // that plate.
            string sel = "DELETE FROM History WHERE CarNumberPlate=@CarNumberPlate";
            SqlCommand cmd = new SqlCommand(sel, con);
            cmd.Parameters.Add("CarNumberPlate", System.Data.SqlDbType.NVarChar);
            
                cmd.Parameters["CarNumberPlate"].Value = p.CarNumberPlate ;
             
            // Every car of this driver is deleted, so the visits of all its cars are removed first.
            string selh = "DELETE FROM History WHERE CarNumberPlate IN (SELECT CarNumberPlate FROM Car WHERE PersonalCode=@PersonalCode)";
            SqlCommand cmdh = new SqlCommand(selh, con);
            cmdh.Parameters.Add("PersonalCode", System.Data.SqlDbType.NVarChar);
            // The PersonalCode bound here also picks the Car and Driver rows removed by the next
            // two commands.
            cmdh.Parameters["PersonalCode"].Value = p.PersonalCode;
            string sela = "DELETE FROM Car WHERE PersonalCode=@PersonalCode";
            SqlCommand cmda = new SqlCommand(sela, con);
            cmda.Parameters.Add("PersonalCode", System.Data.SqlDbType.NVarChar);
            cmda.Parameters["PersonalCode"].Value = p.PersonalCode;
            string selb = "DELETE FROM Driver WHERE PersonalCode=@PersonalCode";
            SqlCommand cmdb = new SqlCommand(selb, con);
            cmdb.Parameters.Add("PersonalCode", System.Data.SqlDbType.NVarChar);
            cmdb.Parameters["PersonalCode"].Value = p.PersonalCode ;
            // The four statements share one open connection and run in the order shown, with no
            // transaction and no try. An exception from any of them leaves the earlier deletes in
            // place and propagates to the caller.
            con.Open();
                cmd.ExecuteNonQuery();
                cmdh.ExecuteNonQuery();
                cmda.ExecuteNonQuery();
                cmdb.ExecuteNonQuery();
            con.Close();
            return "True";
        }

        /// <summary>
        /// Sets the payment date and paid flag of one car by plate. Both values are bound without
        /// the empty-to-NULL mapping, so an empty string fails to convert to DateTime or bit, and
        /// the exception text is returned.
        /// </summary>
        public string UpdatePayment(Drivers pa)
        {
            try
            {
                using SqlConnection con = new SqlConnection(ConnectionString);
                string sel = "UPDATE Car SET PaymentDate=@PaymentDate,IsPaid=@IsPaid WHERE CarNumberPlate = @CarNumberPlate";
                SqlCommand cmd = new SqlCommand(sel, con);

                cmd.Parameters.Add("CarNumberPlate", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("IsPaid", System.Data.SqlDbType.Bit);
                cmd.Parameters.Add("PaymentDate", System.Data.SqlDbType.DateTime);

                cmd.Parameters["CarNumberPlate"].Value = pa.CarNumberPlate;
                cmd.Parameters["IsPaid"].Value = pa.IsPaid;
                cmd.Parameters["PaymentDate"].Value = pa.PaymentDate;



                con.Open();
                cmd.ExecuteNonQuery();
                con.Close();
                return "True";
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Looks up one car and its driver through the join, filling plate, name, code, email,
        /// address and payment date. A plate with no car, or whose car has no matching driver,
        /// yields a Drivers with these fields unset.
        /// </summary>
        public Drivers ShowByCarPlate(string plate)
        {
            using SqlConnection con = new SqlConnection(ConnectionString);
            string sel = "SELECT Car.[CarNumberPlate],Driver.[DriverName],Driver.[PersonalCode],Driver.[Email],Driver.[Address],Car.[PaymentDate] FROM Driver INNER JOIN Car ON Driver.PersonalCode = Car.PersonalCode WHERE CarNumberPlate = @plate";
            SqlCommand com = new SqlCommand(sel, con);
            com.Parameters.Add("plate", System.Data.SqlDbType.NVarChar);
            com.Parameters["plate"].Value = plate;
            con.Open();
            SqlDataReader reader = com.ExecuteReader();
            Drivers driver = new Drivers();
            while (reader.Read())
            {
                driver.CarNumberPlate = reader["CarNumberPlate"].ToString();
                driver.DriverName = reader["DriverName"].ToString();
                driver.PersonalCode = reader["PersonalCode"].ToString();
                driver.Email = reader["Email"].ToString();
                driver.Address = reader["Address"].ToString();
                driver.PaymentDate = reader["PaymentDate"].ToString();
            }
            con.Close();
            return driver;
        }

        /// <summary>
        /// Same lookup as ShowByCarPlate, but returns the IsPriority and IsPaid flags in place of
        /// the payment date, each as True or False text, or empty when NULL.
        /// </summary>
        public Drivers ShowInfoMain(string plate)
        {
            using SqlConnection con = new SqlConnection(ConnectionString);
            string sel = "SELECT Car.[CarNumberPlate],Driver.[DriverName],Driver.[PersonalCode],Driver.[Email],Driver.[Address],Car.[IsPriority],Car.[IsPaid] FROM Driver INNER JOIN Car ON  Driver.PersonalCode = Car.PersonalCode  WHERE CarNumberPlate = @plate";
            SqlCommand com = new SqlCommand(sel, con);
            com.Parameters.Add("plate", System.Data.SqlDbType.NVarChar);
            com.Parameters["plate"].Value = plate;
            con.Open();
            SqlDataReader reader = com.ExecuteReader();
            Drivers driver = new Drivers();
            while (reader.Read())
            {
                driver.CarNumberPlate = reader["CarNumberPlate"].ToString();
                driver.DriverName = reader["DriverName"].ToString();
                driver.PersonalCode = reader["PersonalCode"].ToString();
                driver.Email = reader["Email"].ToString();
                driver.Address = reader["Address"].ToString();
                driver.IsPaid = reader["IsPaid"].ToString();
                driver.IsPriority = reader["IsPriority"].ToString();
            }
            con.Close();
            return driver;
        }
    }
}

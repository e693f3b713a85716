/*
 * Records and queries car visits stored as plate-and-date rows in a History table. AddHistory
 * writes one visit; the other methods filter by exact date, by month and year, or by year, and
 * either list rows, list distinct plates or count them. Each method opens its own connection from
 * ConnectionString. Filter values arrive as strings that SQL Server converts when comparing them
 * with the Date column or with the month and year numbers taken from it. The distinct counts
 * measure how many cars came, while the per-plate counts measure how many visits one car made.
 */
using System;
using System.Collections.Generic;
using Entity;
using System.Data.SqlClient;
using System.Collections;

namespace Business
{
    public class BoHistory
    {
        private string connectionString;
        /// <summary>
        /// Connection string read by every method; it has to be set before the first call.
        /// </summary>
        public string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value; }
        }

        /// <summary>
        /// Inserts one visit row and returns "True" on success, or the exception text if any step
        /// fails.
        /// </summary>
        public string AddHistory(History p)
        {
            try
            {
                using SqlConnection con = new SqlConnection(ConnectionString);
                string sel = "insert into [History](CarNumberPlate,Date) values(@CarNumberPlate,@Date)";
                SqlCommand cmd = new SqlCommand(sel, con);

                cmd.Parameters.Add("CarNumberPlate", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("Date", System.Data.SqlDbType.Date);

               
                    cmd.Parameters["CarNumberPlate"].Value = p.CarNumberPlate;
               
                    // Date is bound without an empty-to-NULL mapping and converted to a SQL date
                    // when the command runs. An empty or unreadable string fails there and is
                    // reported through the catch.
                    cmd.Parameters["Date"].Value = p.Date;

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
        /// Returns every visit on one exact date whose plate contains the given text, one History
        /// per row, so a car that came twice that day appears twice.
        /// </summary>
        public ArrayList SearchByCarNumberPlate(string date, string plate)
        {
            using SqlConnection con = new SqlConnection(ConnectionString);
            string sel = "SELECT [CarNumberPlate],[Date] FROM History WHERE [Date]= @date AND CarNumberPlate LIKE @CarNumberPlate";
            SqlCommand cmd = new SqlCommand(sel, con);
            // The date is sent as text and SQL Server converts it when comparing with the Date
            // column, so it must be in a form the server reads as a date.
            cmd.Parameters.Add("date", System.Data.SqlDbType.NVarChar);
            // A null date becomes NULL, and a comparison with NULL is never true, so no rows come
            // back.
            cmd.Parameters["date"].Value = (object)date ?? DBNull.Value;
            cmd.Parameters.Add("CarNumberPlate", System.Data.SqlDbType.NVarChar);
            cmd.Parameters["CarNumberPlate"].Value = "%" + plate + "%";
            con.Open();
            SqlDataReader reader = cmd.ExecuteReader();
            ArrayList List = new ArrayList();
            while (reader.Read())
            {
                History p = new History();
                p.CarNumberPlate = reader["CarNumberPlate"].ToString();
                // Date is turned into text with ToString, so a date column comes back as DateTime
                // text in the current culture.
                p.Date = reader["Date"].ToString();
                List.Add(p);
            }
            con.Close();
            return List;
        }

        /// <summary>
        /// Month and year are compared with the numbers month() and year() take from Date. The text
        /// is converted to a number, so 3 and 03 both match March; the plate filter is the same
        /// substring match as above.
        /// </summary>
        public ArrayList SearchCarByMonth( string month , string year ,string plate)
        {
            using SqlConnection con = new SqlConnection(ConnectionString);
            string sel = "SELECT [CarNumberPlate],[Date] FROM History WHERE month([Date])= @month AND year([Date]) = @year AND CarNumberPlate LIKE @CarNumberPlate";
            SqlCommand cmd = new SqlCommand(sel, con);
            cmd.Parameters.Add("month", System.Data.SqlDbType.NVarChar);
            cmd.Parameters["month"].Value = (object)month ?? DBNull.Value;
            cmd.Parameters.Add("year", System.Data.SqlDbType.NVarChar);
            cmd.Parameters["year"].Value = (object)year ?? DBNull.Value;
            cmd.Parameters.Add("CarNumberPlate", System.Data.SqlDbType.NVarChar);
            cmd.Parameters["CarNumberPlate"].Value = "%" + plate + "%";
            con.Open();
            SqlDataReader reader = cmd.ExecuteReader();
            ArrayList List = new ArrayList();
            while (reader.Read())
            {
                History p = new History();
                p.CarNumberPlate = reader["CarNumberPlate"].ToString();
                p.Date = reader["Date"].ToString();
                List.Add(p);
            }
            con.Close();
            return List;
        }

        /// <summary>
        /// Same as SearchCarByMonth with only the year filter, so a plate's visits across the whole
        /// year are listed row by row.
        /// </summary>
        public ArrayList SearchCarByYear(string year,string plate)
        {
            using SqlConnection con = new SqlConnection(ConnectionString);
            string sel = "SELECT [CarNumberPlate],[Date] FROM History WHERE year([Date])= @year AND CarNumberPlate LIKE @CarNumberPlate";
            SqlCommand cmd = new SqlCommand(sel, con);
            cmd.Parameters.Add("year", System.Data.SqlDbType.NVarChar);
            cmd.Parameters["year"].Value = (object)year ?? DBNull.Value;
            cmd.Parameters.Add("CarNumberPlate", System.Data.SqlDbType.NVarChar);
            cmd.Parameters["CarNumberPlate"].Value = "%" + plate + "%";
            con.Open();
            SqlDataReader reader = cmd.ExecuteReader();
            ArrayList List = new ArrayList();
            while (reader.Read())
            {
                History p = new History();
                p.CarNumberPlate = reader["CarNumberPlate"].ToString();
                p.Date = reader["Date"].ToString();
                List.Add(p);
            }
            con.Close();
            return List;
        }

        /// <summary>
        /// Lists each plate seen on the date once, however many visits it had; only CarNumberPlate
        /// is set on the returned History objects.
        /// </summary>
        public ArrayList SearchByDate(string date)
        {
            using SqlConnection con = new SqlConnection(ConnectionString);
            // The table is named with its database and schema, so the query reaches that database
            // whatever catalog the connection string selects.
            string sel = "SELECT Distinct  [CarNumberPlate] FROM [AutoCarParking].[dbo].[History] WHERE [Date]= @date";
            SqlCommand cmd = new SqlCommand(sel, con);
            cmd.Parameters.Add("date", System.Data.SqlDbType.NVarChar);
            cmd.Parameters["date"].Value = (object)date ?? DBNull.Value;
            con.Open();
            SqlDataReader reader = cmd.ExecuteReader();
            ArrayList List = new ArrayList();
            while(reader.Read())
            {
                History p = new History();
                p.CarNumberPlate = reader["CarNumberPlate"].ToString();
                List.Add(p);
            }
            con.Close();
            return List;    
        }

        /// <summary>
        /// Distinct plates seen in the given month of the given year; a null month or year matches
        /// nothing.
        /// </summary>
        public ArrayList SearchByMonth(string month , string year)
        {
            using SqlConnection con = new SqlConnection(ConnectionString);
            string sel = "SELECT Distinct  [CarNumberPlate] FROM [AutoCarParking].[dbo].[History] WHERE month([Date])= @month AND year([Date]) = @year";
            SqlCommand cmd = new SqlCommand(sel, con);
            cmd.Parameters.Add("month", System.Data.SqlDbType.NVarChar);
            cmd.Parameters["month"].Value = (object)month ?? DBNull.Value;
            cmd.Parameters.Add("year", System.Data.SqlDbType.NVarChar);
            cmd.Parameters["year"].Value = (object)year ?? DBNull.Value;
            con.Open();
            SqlDataReader reader = cmd.ExecuteReader();
            ArrayList List = new ArrayList();
            while (reader.Read())
            {
                History p = new History();
                p.CarNumberPlate = reader["CarNumberPlate"].ToString();
                List.Add(p);
            }
            con.Close();
            return List;
        }

        /// <summary>
        /// Distinct plates seen in any month of the given year.
        /// </summary>
        public ArrayList SearchByYear(string year)
        {
            using SqlConnection con = new SqlConnection(ConnectionString);
            string sel = "SELECT Distinct  [CarNumberPlate] FROM [AutoCarParking].[dbo].[History] WHERE  year([Date]) = @year";
            SqlCommand cmd = new SqlCommand(sel, con);
            cmd.Parameters.Add("year", System.Data.SqlDbType.NVarChar);
            cmd.Parameters["year"].Value = (object)year ?? DBNull.Value;
            con.Open();
            SqlDataReader reader = cmd.ExecuteReader();
            ArrayList List = new ArrayList();
            while (reader.Read())
            {
                History p = new History();
                p.CarNumberPlate = reader["CarNumberPlate"].ToString();
                List.Add(p);
            }
            con.Close();
            return List;
        }

        /// <summary>
        /// Counts cars, not visits: each plate seen on the date counts once.
        /// </summary>
        public int Countday(string date)
        {
            using SqlConnection con = new SqlConnection(ConnectionString);
            string sel = "SELECT Count(Distinct [CarNumberPlate]) FROM [AutoCarParking].[dbo].[History] WHERE [Date]= @date";
            SqlCommand cmd = new SqlCommand(sel, con);
            cmd.Parameters.Add("date", System.Data.SqlDbType.NVarChar);
            cmd.Parameters["date"].Value = (object)date ?? DBNull.Value;
            con.Open();
            // COUNT always returns one int row, 0 when nothing matches, so the cast to int
            // receives a number.
            int count = (int)cmd.ExecuteScalar();
            con.Close();
            return count;

        }
        /// <summary>
        /// Month-and-year version of Countday. With a null month or year the filter matches no rows
        /// and the result is 0.
        /// </summary>
        public int CountMonth( string m , string y)
        {
            using SqlConnection con = new SqlConnection(ConnectionString);
            string sel = "SELECT Count(Distinct [CarNumberPlate]) FROM [AutoCarParking].[dbo].[History] WHERE month([Date])= @month AND year([Date]) = @year";
            SqlCommand cmd = new SqlCommand(sel, con);
            cmd.Parameters.Add("month", System.Data.SqlDbType.NVarChar);
            cmd.Parameters["month"].Value = (object)m ?? DBNull.Value;
            cmd.Parameters.Add("year", System.Data.SqlDbType.NVarChar);
            cmd.Parameters["year"].Value = (object)y ?? DBNull.Value;
            con.Open();
            int count = (int)cmd.ExecuteScalar();
            con.Close();
            return count;

        }
        /// <summary>
        /// Counts distinct plates seen at any time in the year.
        /// </summary>
        public int CountYear( string y)
        {
            using SqlConnection con = new SqlConnection(ConnectionString);
            string sel = "SELECT Count(Distinct [CarNumberPlate]) FROM [AutoCarParking].[dbo].[History] WHERE year([Date]) = @year";
            SqlCommand cmd = new SqlCommand(sel, con);
            cmd.Parameters.Add("year", System.Data.SqlDbType.NVarChar);
            cmd.Parameters["year"].Value = (object)y ?? DBNull.Value;
            con.Open();
            int count = (int)cmd.ExecuteScalar();
            con.Close();
            return count;

        }
        /// <summary>
        /// Counts visits, not cars: a plate recorded three times on the date gives 3 here but adds
        /// only 1 to Countday. The plate must match exactly, unlike the LIKE searches.
        /// </summary>
        public int CountPlate(string d,string p)
        {
            using SqlConnection con = new SqlConnection(ConnectionString);
            string sel = "SELECT Count([CarNumberPlate]) FROM [AutoCarParking].[dbo].[History] WHERE [Date]= @date AND [CarNumberPlate] = @plate";
            SqlCommand cmd = new SqlCommand(sel, con);
            cmd.Parameters.Add("date", System.Data.SqlDbType.NVarChar);
            cmd.Parameters["date"].Value = (object)d ?? DBNull.Value;
            cmd.Parameters.Add("plate", System.Data.SqlDbType.NVarChar);
            cmd.Parameters["plate"].Value = (object)p ?? DBNull.Value;
            con.Open();
            int count = (int)cmd.ExecuteScalar();
            con.Close();
            return count;
        }
        /// <summary>
        /// Number of visits by one exact plate in the given month and year.
        /// </summary>
        public int CountPlatebyMonth(string m ,string y, string p)
        {
            using SqlConnection con = new SqlConnection(ConnectionString);
            string sel = "SELECT Count([CarNumberPlate]) FROM [AutoCarParking].[dbo].[History] WHERE month([Date])= @month AND year([Date])= @year AND [CarNumberPlate] = @plate";
            SqlCommand cmd = new SqlCommand(sel, con);
            cmd.Parameters.Add("month", System.Data.SqlDbType.NVarChar);
            cmd.Parameters["month"].Value = (object)m ?? DBNull.Value;
            cmd.Parameters.Add("year", System.Data.SqlDbType.NVarChar);
            cmd.Parameters["year"].Value = (object)y ?? DBNull.Value;
            cmd.Parameters.Add("plate", System.Data.SqlDbType.NVarChar);
            cmd.Parameters["plate"].Value = (object)p ?? DBNull.Value;
            con.Open();
            int count = (int)cmd.ExecuteScalar();
            con.Close();
            return count;
        }
        /// <summary>
        /// Number of visits by one exact plate in the given year; a null plate or year gives 0.
        /// </summary>
        public int CountPlateByYear(string y, string p)
        {
            using SqlConnection con = new SqlConnection(ConnectionString);
            string sel = "SELECT Count([CarNumberPlate]) FROM [AutoCarParking].[dbo].[History] WHERE year([Date])= @year AND [CarNumberPlate] = @plate";
            SqlCommand cmd = new SqlCommand(sel, con);
            cmd.Parameters.Add("year", System.Data.SqlDbType.NVarChar);
            cmd.Parameters["year"].Value = (object)y ?? DBNull.Value;
            cmd.Parameters.Add("plate", System.Data.SqlDbType.NVarChar);
            cmd.Parameters["plate"].Value = (object)p ?? DBNull.Value;
            con.Open();
            int count = (int)cmd.ExecuteScalar();
            con.Close();
            return count;
        }
    }
    
}

namespace Entity
{
    /// <summary>
    /// One car visit, as BoHistory reads and writes it.
    /// </summary>
    public class History
    {
        private string carNumberPlate;
        public string CarNumberPlate
        {
            get { return carNumberPlate; }
            set { carNumberPlate = value; }
        }

        private string date;
        public string Date
        {
            get { return date; }
            set { date = value; }
        }
    }
}

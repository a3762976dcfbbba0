/*
 * Payer record: the numeric ID and the short name used for lookup and login.
 */
namespace Zeus.Logic.Items
{
    public class Platnik
    {
        public int ID { get; set; }
        public string NAZWASKR { get; set; }
    }
}

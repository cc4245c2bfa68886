/*
 * Holds a company's id, name, server and database, and shows it as "Name (Server/Database)", for
 * example "Sales (SRV1/SalesDb)".
 */
namespace Draroro.Sage200.Models
{
    public class AdminCompany
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Server { get; set; }
        public string Database { get; set; }

        public override string ToString()
        {
            return Name + " (" + Server + "/" + Database + ")";
        }
    }
}

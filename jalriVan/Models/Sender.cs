/*
 * A SQLite table row for one sender: string fields for name, URL, login and items, keyed by an
 * auto-incremented integer Id.
 */
using SQLite;

namespace jalriVan.Models
{
    public class Sender
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string SenderName { get; set; }

        public string URL { get; set; }

        public string UserID { get; set; }

        public string Password { get; set; }

        public string VolumeName { get; set; }

        public string ItemID { get; set; }

        public string LinkTitle { get; set; }
    }
}

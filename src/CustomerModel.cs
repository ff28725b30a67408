/*
 * Holds one customer entry, with a flag for whether it is checked.
 */
namespace LorveLin
{
    public class CustomerModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public bool IsSelected { get; set; }
    }
}

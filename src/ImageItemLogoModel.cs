/*
 * Holds one logo entry: its position text and image address.
 */
namespace LorveLin
{
    public class ImageItemLogoModel
    {
        public string Position { get; set; }

        public string Url { get; set; }
    }
}

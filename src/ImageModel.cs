/*
 * Wraps one service reply: status text, message and the list of image entries.
 */
namespace LorveLin
{
    using System.Collections.Generic;

    public class ImageModel
    {
        public string Status { get; set; }

        public string Message { get; set; }

        public List<ImageItemModel> Data { get; set; }
    }
}

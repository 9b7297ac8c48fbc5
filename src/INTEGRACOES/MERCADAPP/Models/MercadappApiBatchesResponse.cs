/*
 * Reply to a batch upload, with a success flag and the attachment URL.
 */
namespace MERCADAPP
{
    public class MercadappApiBatchesResponse
    {
        public bool success { get; set; }
        public Attachment attachment { get; set; }

        public class Attachment
        {
            public string url { get; set; }
        }
    }
}

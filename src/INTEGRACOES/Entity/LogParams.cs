/*
 * Plain data holder with nine public get/set properties, eight strings and one Response, and no
 * logic, so every field stays null until a caller sets it.
 */
namespace PixGateway.Entity
{
    public class LogParams
    {
        public string integradora { get; set; }
        public string status { get; set; }
        public string id { get; set; }
        public string tipo { get; set; }
        public Response response { get; set; }
        public string status_code { get; set; }
        public string status_request { get; set; }
        public string mensagem { get; set; }
        public string error { get; set; }
    }
}

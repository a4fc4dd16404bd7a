/*
 * Username and password handed to a login background worker.
 */
namespace RenvoFen.Model
{
    public class LoginWorkerArgs
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}

namespace RenvoFen.Model
{
    /// <summary>
    /// A hash and salt pair. Password2 holds the hashed value, not the plain password.
    /// </summary>
    public class HashSalt
    {
        public string Password2 { get; set; }
        public string Salt { get; set; }
    }
}

namespace RenvoFen.Model
{
    /// <summary>
    /// A hash and salt pair. Hash holds the hashed value, not the plain password.
    /// </summary>
    public class HashSalt
    {
        public string Hash { get; set; }
        public string Salt { get; set; }
    }
}

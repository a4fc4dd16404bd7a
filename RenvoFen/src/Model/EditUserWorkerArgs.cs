/*
 * Pairs a user's old model with the edited one for an edit worker.
 */
namespace RenvoFen.Model
{
    public class EditUserWorkerArgs
    {
        public UserModel OldModel { get; set; }
        public UserModel NewModel { get; set; }
    }
}

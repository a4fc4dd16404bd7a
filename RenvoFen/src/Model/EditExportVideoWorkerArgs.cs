/*
 * Lower and upper bounds plus a mask image, passed to a video export worker.
 */
namespace RenvoFen.Model
{
    public class EditExportVideoWorkerArgs
    {
        public double LowerValue { get; set; }
        public double UpperValue { get; set; }
        public string MaskImage { get; set; }
    }
}

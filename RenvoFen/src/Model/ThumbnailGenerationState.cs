namespace RenvoFen.Model
{
    /// <summary>
    /// Where a video's thumbnail stands; VideosPage shows the picture once it is Generated.
    /// </summary>
    public enum ThumbnailGenerationState
    {
        NotStarted,
        Generating,
        Generated,
        Failed
    }
}

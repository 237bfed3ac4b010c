namespace ScannedDocumentsPostProcessor.Models
{
    /// <summary>
    /// The phases of one page that PageProcessor reports, in the order they finish.
    /// </summary>
    enum EProcessingPhase
    {
        SkewCorrection,
        Segmentation,
        Clustering
    }
}

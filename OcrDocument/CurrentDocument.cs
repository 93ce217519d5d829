using OcrBase;

namespace OcrDocument
{
    /// <summary>
    /// The document open in the program; nothing opens one yet.
    /// </summary>
    public class CurrentDocument
    {
        public GrayImage OpenedDocument { get; set; }
    }
}

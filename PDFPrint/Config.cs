namespace PDFPrint
{
    /// <summary>What the page sends with printPDF: the PDF's address on the server.</summary>
    public class Config
    {
        public string url;
    }
}

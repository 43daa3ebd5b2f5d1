namespace BraneTro
{
    /// <summary>
    /// Codes that SendEmailRepository.SendError reports for these failures.
    /// </summary>
    public static class ErrorReport
    {
        public const int Recipe_Image = 7001;
        public const int Link_PDF_to_Supplier = 7002;
        public const int Hide_Invoice = 7003;
    }
}

namespace elletor.core
{
    /// <summary>
    /// The outcome of checking one family against its chosen subcategory.
    /// </summary>
    public class FamilyUpdateStatus
    {
        public bool IsUpdated { get; set; }
        public bool HasErrors { get; set; }
        public string Message { get; set; }
    }
}

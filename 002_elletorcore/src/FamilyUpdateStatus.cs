namespace elletor.core
{
    /// <summary>
    /// The outcome of checking a family against its configured category.
    /// </summary>
    public class FamilyUpdateStatus
    {
        public bool IsUpdated { get; set; }
        public bool HasErrors { get; set; }
        public string Message { get; set; }
    }
}

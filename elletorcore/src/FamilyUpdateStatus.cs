namespace elletor.core
{
    /// <summary>
    /// The result of checking a family against its ElleTor category.
    /// </summary>
    public class FamilyUpdateStatus
    {
        public bool IsUpdated { get; set; }
        public bool HasErrors { get; set; }
        public string Message { get; set; }
    }
}

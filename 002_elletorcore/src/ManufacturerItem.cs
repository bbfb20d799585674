namespace elletor.core
{
    /// <summary>
    /// A manufacturer as the API sends it with families, templates and pumps.
    /// </summary>
    public class ManufacturerItem
    {
        public string Name { get; set; }
        public string URL_IMG_L { get; set; }
        public string URL_Site { get; set; }
    }
}

namespace elletor.core
{
    /// <summary>
    /// The heading of a group of templates in the template window: the tag's name and its colour.
    /// </summary>
    public class TemplateTag
    {
        public string TagName { get; set; }
        public string TagColor { get; set; }
    }

    /// <summary>
    /// The colours of the template tags, as WPF colour strings.
    /// </summary>
    public static class TemplateTagColors
    {
        public const string gray = "#7F8C8D";
        public const string red = "#C0392B";
        public const string green = "#27AE60";
        public const string darkBlue = "#1F3A5F";
        public const string lightGray = "#95A5A6";
        public const string blue = "#2E86C1";
    }
}

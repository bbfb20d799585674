using Autodesk.Revit.UI;
using elletor.res;

namespace elletor.core
{
    /// <summary>
    /// What a ribbon button shows and which command of elletor.core it runs.
    /// </summary>
    public class RevitPushButtonDataModel : RevitPullButtonDataModel
    {
        public string CommandNamespacePath { get; set; }
    }

    /// <summary>
    /// What a pulldown button shows; its commands are added to it.
    /// </summary>
    public class RevitPullButtonDataModel
    {
        public string Label { get; set; }
        public RibbonPanel Panel { get; set; }
        public string Tooltip { get; set; }
        public string IconImageName { get; set; }
    }

    /// <summary>
    /// Builds the ribbon's buttons for commands of elletor.core.dll.
    /// </summary>
    public static class RevitPushButton
    {
        /// <summary>
        /// A large button placed on the model's panel.
        /// </summary>
        public static PushButton Create(RevitPushButtonDataModel data)
        {
            return data.Panel.AddItem(CreatePushButtonData(data)) as PushButton;
        }

        /// <summary>
        /// The data of a large button, to be placed in a pulldown.
        /// </summary>
        public static PushButtonData CreatePushButtonData(RevitPushButtonDataModel data)
        {
            PushButtonData buttonData = CreateDropDownItem(data);
            buttonData.LargeImage = ResourceImage.GetIcon(data.IconImageName);
            return buttonData;
        }

        /// <summary>
        /// The data of a button for a stack; its small image is set by the caller.
        /// </summary>
        public static PushButtonData CreateDropDownItem(RevitPushButtonDataModel data)
        {
            return new PushButtonData(data.CommandNamespacePath, data.Label, CoreAssembly.GetAssemblyLocation(), data.CommandNamespacePath)
            {
                ToolTip = data.Tooltip
            };
        }

        public static PulldownButton CreatePullDownBtn(RevitPullButtonDataModel data)
        {
            PulldownButtonData buttonData = CreatePullDownBtnData(data);
            buttonData.LargeImage = ResourceImage.GetIcon(data.IconImageName);
            return data.Panel.AddItem(buttonData) as PulldownButton;
        }

        public static PulldownButtonData CreatePullDownBtnData(RevitPullButtonDataModel data)
        {
            return new PulldownButtonData(data.Label, data.Label)
            {
                ToolTip = data.Tooltip
            };
        }
    }
}

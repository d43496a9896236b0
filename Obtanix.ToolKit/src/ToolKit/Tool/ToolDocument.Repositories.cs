namespace Obtanix.ToolKit.Tool
{
    public partial class ToolDocument
    {
        /// <summary>
        /// The images of the open tool, shared by its controls and edited in the designer.
        /// </summary>
        public static ImageRepository ImageRepository { get; } = new ImageRepository();

        /// <summary>
        /// The animations of the open tool: a control's animation is swapped for an equal one
        /// already here, so the controls share one instance.
        /// </summary>
        public static AnimationRepository AnimationRepository { get; } = new AnimationRepository();
    }
}

namespace Mitero.Wpf.DragDrop
{
    /// <summary>
    /// Defines an interface for controls that wish to respond to drag events.
    /// </summary>
    public interface IDragDropFeedback
    {
        /// <summary>
        /// Called when a drag occurs on the control.
        /// </summary>
        void OnDragEnter();

        /// <summary>
        /// Called when a drag leaves the control.
        /// </summary>
        void OnDragLeave();

        /// <summary>
        /// Called when a drag-drop occurs on the control.
        /// </summary>
        void OnDrop();
    }
}

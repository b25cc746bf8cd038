using System.Windows;

namespace Mitero.Wpf.DragDrop
{
    /// <summary>
    /// Represents a class that is capable of consuming a drag-drop operation.
    /// </summary>
    public interface IDragDroppable
    {
        /// <summary>
        /// Gets the label to display on the drag drop window adorner.
        /// </summary>
        string DragAdornerLabel { get; }

        /// <summary>
        /// Gets or sets the drag-drop arguments.  This is set just prior to invoking <see cref="IsValidDrop"/> and <see cref="Drop"/>.
        /// </summary>
        DragEventArgs DragDropArgs { get; set; }

        /// <summary>
        /// Determines if the drop operation is valid.
        /// </summary>
        /// <param name="e">Drag drop event details.</param>
        /// <returns>True if the drop operation is valid, false otherwise.</returns>
        bool IsValidDrop(DragEventArgs e);

        /// <summary>
        /// Perfoms a drag-drop operation.
        /// </summary>
        /// <param name="data">The data to drop.</param>
        /// <returns>True if the drop operation succeeds (should be true if <see cref="IsValidDrop"/> if true), otherwise false.</returns>
        bool Drop(IDataObject data);
    }
}

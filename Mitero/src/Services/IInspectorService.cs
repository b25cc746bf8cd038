using Microsoft.Office.Interop.Outlook;

namespace Mitero.Services
{
    /// <summary>
    /// Inspector lifecycle handling. MarkAsNewInspector and ShouldIgnoreNewInspector work together
    /// to keep the new-inspector work from running twice.
    /// </summary>
    public interface IInspectorService
    {
        void HandleNewInspector(Inspector inspector);

        void HandleInspectorActivate(Inspector inspector);

        void HandleInspectorDeactivate(Inspector inspector);

        void HandleInspectorClose(Inspector inspector);

        void ConvertAttachments();

        /// <summary>
        /// clean up handlers
        /// </summary>
        void Stop();

        /// <summary>
        /// Mark the inspector as new, so that event handlers can all it as NewInspector - Item_Open triggered.
        /// </summary>
        /// <param name="inspector"></param>
        void MarkAsNewInspector(Inspector inspector);
        /// <summary>
        /// True when this inspector has already been handled as new.
        /// </summary>
        bool ShouldIgnoreNewInspector(Inspector inspector);
    }
}

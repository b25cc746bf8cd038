// Host stand-in for Add-in Express's ribbon and command-bar controls (AddinExpress.MSO): the properties
// the add-in sets and the click events it handles. A host clicks a control with PerformClick (Office
// delivers no click to a disabled or hidden control) and runs a built-in command with PerformAction.
using System.Collections.Generic;
using System.Drawing;

namespace AddinExpress.MSO
{
    public enum ADXRibbonXControlSize
    {
        adxRibbonXControlSizeRegular = 0,
        adxRibbonXControlSizeLarge = 1
    }

    /// <summary>What a click handler learns about the clicked control; Context is the selection a context menu was opened on.</summary>
    public interface IRibbonControl
    {
        string Id { get; }
        object Context { get; }
    }

    public interface IADXRibbonComponent
    {
        bool Enabled { get; set; }
        string ScreenTip { get; set; }
    }

    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);

    public delegate void ADXRibbonCommandOnAction_EventHandler(object sender, IRibbonControl control, bool pressed, ADXCancelEventArgs e);

    public delegate void ADXClick_EventHandler(object sender);

    internal class RibbonControlContext : IRibbonControl
    {
        public RibbonControlContext(string id, object context)
        {
            Id = id;
            Context = context;
        }

        public string Id { get; }
        public object Context { get; }
    }

    public abstract class ADXRibbonControl : IADXRibbonComponent
    {
        public string Id { get; set; }
        public string Caption { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public string ScreenTip { get; set; }
        public string SuperTip { get; set; }
        public Image Glyph { get; set; }
        public bool Pressed { get; set; }
        public ADXRibbonXControlSize Size { get; set; }

        public event ADXRibbonOnAction_EventHandler OnClick;

        /// <summary>For a host: clicks the control; false (and nothing raised) when it is disabled or hidden.</summary>
        public bool PerformClick(bool pressed = false, object context = null)
        {
            if (!Enabled || !Visible)
            {
                return false;
            }

            OnClick?.Invoke(this, new RibbonControlContext(Id, context), pressed);
            return true;
        }
    }

    public class ADXRibbonButton : ADXRibbonControl
    {
    }

    public class ADXRibbonDialogBoxLauncher : ADXRibbonControl
    {
    }

    /// <summary>A button with a menu of further controls.</summary>
    public class ADXRibbonSplitButton : ADXRibbonControl
    {
        public List<IADXRibbonComponent> Controls { get; } = new List<IADXRibbonComponent>();
    }

    public class ADXRibbonMenu : ADXRibbonControl
    {
        public List<IADXRibbonComponent> Controls { get; } = new List<IADXRibbonComponent>();
    }

    public class ADXRibbonGroup : ADXRibbonControl
    {
        public List<IADXRibbonComponent> Controls { get; } = new List<IADXRibbonComponent>();

        /// <summary>The group as a container of ribbon controls.</summary>
        public ADXRibbonGroup AsRibbon => this;
    }

    /// <summary>Takes over one of Office's built-in commands (IdMso); a handler cancels Office's own action.</summary>
    public class ADXRibbonCommand
    {
        public string IdMso { get; set; }

        public event ADXRibbonCommandOnAction_EventHandler OnAction;

        /// <summary>For a host: runs the command; true when a handler cancelled Office's own action.</summary>
        public bool PerformAction(bool pressed = false, object context = null)
        {
            var e = new ADXCancelEventArgs();
            OnAction?.Invoke(this, new RibbonControlContext(IdMso, context), pressed, e);
            return e.Cancel;
        }
    }

    /// <summary>A button on a command bar (the pre-ribbon toolbars).</summary>
    public class ADXCommandBarButton
    {
        public string Caption { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;

        public event ADXClick_EventHandler Click;

        /// <summary>For a host: clicks the button; false (and nothing raised) when it is disabled or hidden.</summary>
        public bool PerformClick()
        {
            if (!Enabled || !Visible)
            {
                return false;
            }

            Click?.Invoke(this);
            return true;
        }
    }
}

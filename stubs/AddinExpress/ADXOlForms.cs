// Host stand-in for Add-in Express's Outlook form regions (AddinExpress.OL): a form embedded in an
// explorer or inspector (ADXOlForm, a Windows Forms Form) and the item that owns one such form per window
// (ADXOlFormsCollectionItem). Here a window's form is created the first time GetForm asks for it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace AddinExpress.OL
{
    public class ADXOlForm : Form
    {
    }

    public class ADXOlFormsCollectionItem
    {
        private readonly Dictionary<object, ADXOlForm> forms = new Dictionary<object, ADXOlForm>();

        /// <summary>Full name of the ADXOlForm subclass shown in each window.</summary>
        public string FormClassName { get; set; }

        /// <summary>The form shown in <paramref name="explorerOrInspector"/>, or null for no window.</summary>
        public ADXOlForm GetForm(object explorerOrInspector)
        {
            if (explorerOrInspector == null)
            {
                return null;
            }

            if (!forms.TryGetValue(explorerOrInspector, out var form))
            {
                var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(FormClassName)).FirstOrDefault(t => t != null)
                    ?? throw new InvalidOperationException("Form class not found: " + FormClassName);
                form = (ADXOlForm)Activator.CreateInstance(type);
                forms[explorerOrInspector] = form;
            }

            return form;
        }
    }
}

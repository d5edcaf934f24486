#region Using directives

using System;
using System.Windows.Forms;
#endregion

namespace UIConfig.Forms {
/// <summary>
/// All forms that wish to save configuration inside a specific MDI panel or save change the size
/// of their window should inherit from this class
/// </summary>
public class UIForm : Form {
    public RestoreUIConfigDelegate UIRestoreEvent;

    /// <summary>
    /// Default constructor, hooks the loading and closing of the form
    /// </summary>
    public UIForm() {
        // Handlers are attached in the base constructor, so every derived form saves and restores
        // without extra code. They run before handlers a derived form adds later in its own
        // constructor.
        this.Load += new EventHandler(this.formLoad);
        this.FormClosing += new FormClosingEventHandler(this.formClosing);
    }

    /// <summary>
    /// Event fired when the form loads
    /// </summary>
    private void formLoad(object sender, EventArgs e) {
        try {
            // Any form takes its last position and size from the file; a form placed so is not
            // centred afterwards (Mono places a form by StartPosition after the Load event)
            if(UserConfiguration.Configuration.GetFrmConfiguration(this)) {
                this.StartPosition = FormStartPosition.Manual;
            }

            // If the form is an MDI form, look into the file to
            // check for the last position and size inside that MDI form
            if(this.IsMdiContainer) {
                UserConfiguration.Configuration.GetMdiChildrenConfiguration(this, this.UIRestoreEvent);
            }
        } catch(Exception exc) {
            // Errors are only traced, so a bad configuration never stops the form from loading.
            System.Diagnostics.Trace.WriteLine(exc.Message);
        }
    }

    /// <summary>
    /// Event fired when the form closes
    /// </summary>
    private void formClosing(object sender, FormClosingEventArgs e) {
        try {
            // If the form is an MDI form, save the position and size to the file
            // so it may be restored next time the form is opened
            if(this.IsMdiContainer) {
                UserConfiguration.Configuration.SetMdiChildrenConfiguration(this);
            }

            // Any form saves its configuration to the file
            UserConfiguration.Configuration.SetFrmConfiguration(this);
        } catch(Exception exc) {
            System.Diagnostics.Trace.WriteLine(exc.Message);
        }
    }
}
}

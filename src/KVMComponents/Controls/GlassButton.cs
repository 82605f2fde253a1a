/*
 * Subclasses the WinForms Button without adding any members or behaviour.
 */
using System.Windows.Forms;

namespace KVMComponents.Controls
{
    public class GlassButton : Button
    {
    }
}

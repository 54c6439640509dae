using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;

namespace TalroRel.App
{
    /// <summary>
    /// Window automation peer that hands out no child peers, so UI Automation clients do not walk
    /// the launcher's generated buttons.
    /// </summary>
    public class CustomWindowAutomationPeer : WindowAutomationPeer
    {
        public CustomWindowAutomationPeer(Window owner) : base(owner)
        {
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            return null;
        }
    }
}

/*
 * Tab page that calls Focus on itself whenever it is clicked.
 */
using System;
using System.Windows.Forms;

namespace MixConfigurator.Widgets.Components
{
  internal class FocusableTabPage : TabPage
  {
    public FocusableTabPage() => this.Click += (sender, args) => (sender as Control).Focus();
  }
}

/*
 * Table layout panel that calls Focus on itself whenever it is clicked.
 */
using System;
using System.Windows.Forms;

namespace MixConfigurator.Widgets.Components
{
  internal class FocusableTableLayoutPanel: TableLayoutPanel
  {
    public FocusableTableLayoutPanel() => this.Click += (sender, args) => (sender as Control).Focus();
  }
}

using System.Windows.Forms;

namespace Melravan.TwinMotion.Revit
{
	partial class SynchSettingsForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
	}
}

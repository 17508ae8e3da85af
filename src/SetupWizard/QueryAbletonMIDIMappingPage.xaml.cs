/*
 * Wizard page whose code only loads its markup-defined content in the constructor.
 */
using System.Windows;
using System.Windows.Controls;



using AutomapServerATLLib;

namespace AutomapServerGUI.SetupWizard
{
	public partial class QueryAbletonMIDIMappingPage : UserControl
	{
		public QueryAbletonMIDIMappingPage()
		{
			this.InitializeComponent();
		}
	}
}

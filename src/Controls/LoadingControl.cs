using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace SecurityAssessmentTool.Controls
{
	public partial class LoadingControl : UserControl
	{
		public LoadingControl()
		{
			InitializeComponent();
		}
	}
}

using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace SecurityAssessmentTool.Controls
{
	public partial class ExpandCollapseControl : UserControl
	{
		public static readonly DependencyProperty TreeListViewProperty = DependencyProperty.Register("TreeListView", typeof(TreeListView), typeof(ExpandCollapseControl));

		public TreeListView TreeListView
		{
			get
			{
				return (TreeListView)GetValue(TreeListViewProperty);
			}
			set
			{
				SetValue(TreeListViewProperty, value);
			}
		}

		public ExpandCollapseControl()
		{
			InitializeComponent();
		}
	}
}

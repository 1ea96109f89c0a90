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
	public class ExpandCollapseControl : UserControl, IComponentConnector
	{
		public static readonly DependencyProperty TreeListViewProperty = DependencyProperty.Register("TreeListView", typeof(TreeListView), typeof(ExpandCollapseControl));

		internal BarButtonItem bExpand;

		internal BarButtonItem bUp;

		private bool _contentLoaded;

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

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri uri = new Uri("/PurpleKnight;component/controls/expandcollapsecontrol.xaml", UriKind.Relative);
				Application.LoadComponent(this, uri);
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				bExpand = (BarButtonItem)target;
				break;
			case 2:
				bUp = (BarButtonItem)target;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}

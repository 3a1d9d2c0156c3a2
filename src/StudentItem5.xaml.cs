/*
 * Shows one student's photo and can show or hide a bonus layout; setting Student also refreshes
 * the image.
 */
using System.Windows;
using System.Windows.Controls;

namespace EasyClassServer
{
	/// <summary>
	/// StudentItem5.xaml 的交互逻辑
	/// </summary>
	public partial class StudentItem5 : UserControl
	{
		private Student _stu;

		public StudentItem5(Student stu)
		{
			InitializeComponent();
			Student = stu;
		}

		public Student Student
		{
			get { return _stu; }
			set
			{
				_stu = value;
				// The value must be non-null, because Photo is read without a check.
				IMG.Source = _stu.Photo;
			}
		}

		public bool IsBonusVisible
		{
			get
			{
				return BonusLayout.Visibility == Visibility.Visible;
			}

			set
			{
				// False uses Hidden, not Collapsed, so the bonus layout keeps its space in the
				// layout.
				BonusLayout.Visibility = value ? Visibility.Visible : Visibility.Hidden;
			}
		}
	}
}
